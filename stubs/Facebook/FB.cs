// Stand-in for the Facebook Unity SDK (sign-in service: initialises, never logs in, every request answers with an error), written from the scripts' calls.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IAppRequestResult : IResult { }
    public interface IAppInviteResult : IResult { }
    public interface IShareResult : IResult { string PostId { get; } }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; private set; }
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    public static class FB
    {
        private const string NotAvailable = "Facebook is not available on this device";

        public static bool IsInitialized { get; private set; }
        /// <summary>
        /// Always false in this stub; the SDK reports whether a user access token is present.
        /// </summary>
        public static bool IsLoggedIn => false;
        public static string AppId => string.Empty;

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { }

        public static void LogOut() { }

        /// <summary>
        /// This stub answers at once with an error result, where the SDK shows a login dialog and
        /// reports the user's outcome.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
            => callback?.Invoke(new ErrorResult());

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
            => callback?.Invoke(new ErrorResult());

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
            => callback?.Invoke(new ErrorResult());

        private sealed class ErrorResult : ILoginResult, IAppRequestResult, IAppInviteResult, IShareResult
        {
            public string Error => NotAvailable;
            public bool Cancelled => false;
            public string RawResult => "{\"error\":\"" + NotAvailable + "\"}";
            public string PostId => null;
        }
    }
}
