// Stand-in for the UniAndroidPermission plug-in (answers as the host's permission setting says), written from the scripts' calls.
using System;

public enum AndroidPermission { WRITE_EXTERNAL_STORAGE }

public static class UniAndroidPermission
{
    static int refusals;
    static bool permitted = true;

    // The host's permission setting, set by the start: how many asks are refused before one is granted (default: none, permitted).
    public static int Refusals { get { return refusals; } set { refusals = value; permitted = value == 0; } }

    public static bool IsPermitted(AndroidPermission permission) => permitted;

    public static void RequestPremission(AndroidPermission permission, Action onAllow = null, Action onDeny = null, Action onDenyAndNeverAskAgain = null)
    {
        if (refusals > 0) { refusals--; onDeny?.Invoke(); }
        else { permitted = true; onAllow?.Invoke(); }
    }
}
