// Stand-in for the Tapjoy ads SDK (never connects), written from the scripts' calls.
namespace TapjoyUnity
{
    public sealed class Tapjoy
    {
        private Tapjoy() { }
        public static bool IsConnected => false;
        public static void Connect() { }
    }
}
