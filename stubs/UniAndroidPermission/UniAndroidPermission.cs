// Stand-in for the UniAndroidPermission plug-in (answers as the host's permission setting says), written from the scripts' calls.
using System;

public enum AndroidPermission { WRITE_EXTERNAL_STORAGE }

public static class UniAndroidPermission
{
    // The host's permission setting, set by the start (default: permitted).
    public static bool Allow { get; set; } = true;

    public static bool IsPermitted(AndroidPermission permission) => Allow;

    public static void RequestPremission(AndroidPermission permission, Action onAllow = null, Action onDeny = null, Action onDenyAndNeverAskAgain = null)
    {
        if (Allow) onAllow?.Invoke();
        else onDeny?.Invoke();
    }
}
