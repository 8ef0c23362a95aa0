// Stand-in for Unity IAP's receipt validation (it holds no key, so it verifies no receipt) and the generated tangle classes, written from the scripts' calls.
using System;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public enum GooglePurchaseState { Purchased, Cancelled, Refunded }

    public interface IPurchaseReceipt
    {
        string transactionID { get; }
        string productID { get; }
        DateTime purchaseDate { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; set; }
        public string transactionID { get; set; }
        public string purchaseToken { get; set; }
        public DateTime purchaseDate { get; set; }
        public GooglePurchaseState purchaseState { get; set; }
    }

    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public int quantity { get; set; }
        public string productID { get; set; }
        public string transactionID { get; set; }
        public string originalTransactionIdentifier { get; set; }
        public DateTime purchaseDate { get; set; }
        public DateTime subscriptionExpirationDate { get; set; }
        public DateTime cancellationDate { get; set; }
    }

    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        // No public key and no root certificate are held, so no receipt can be verified.
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            throw new IAPSecurityException("Cannot verify the receipt: the validator holds no store key");
        }
    }

    // The generated obfuscated-key classes, with no key in them.
    public class GooglePlayTangle
    {
        public static byte[] Data() => new byte[0];
    }

    public class AppleTangle
    {
        public static byte[] Data() => new byte[0];
    }
}
