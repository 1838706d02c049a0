using Microsoft.Win32;

namespace ZenriVel.OS.Windows;

/// <summary>
/// Reads the program's settings under HKEY_CURRENT_USER.
/// </summary>
public static class LORRegistry
{
    [Obsolete("The tray's old settings key; read it only to upgrade what older versions left there.")]
    public static string TrayKeyName() => @"SOFTWARE\ZenriVel\Tray";

    /// <summary>
    /// Returns null when the key or the value is missing, or the value is not a string.
    /// </summary>
    public static string? GetStringValue(string keyName, string valueName)
    {
        using var key = Registry.CurrentUser.OpenSubKey(keyName, false);
        return key?.GetValue(valueName) as string;
    }
}
