/*
 * Holds global debug switches. Every field is readonly and false, so these paths stay off unless
 * the source changes; only IsFreePurchases can be set at runtime, and it also starts false.
 */
using UnityEngine;

public static class DebugDefines
{
    public static readonly bool IsSavingPlainJson = false;
    public static readonly bool IsLoadingPlainJson = false;
    public static readonly bool DisableSound = false;
    public static readonly bool DisableMusic = false;
    public static bool IsFreePurchases { get; set; } = false;
    public static readonly bool DebugMenuEnabled = false;
    public static readonly bool NoStorePrices = false;
    public static readonly bool SkipWebConfigDownload = false;
    public static readonly bool IsSyncDebug = false;
    public static readonly bool IsSavegameCheckKeys = false;
    public static readonly bool EnableAWSSDKLogging = false;
}
