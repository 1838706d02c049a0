using Microsoft.Extensions.Logging;
using ZenriVel.DotNetShared.OS.Interfaces;

namespace ZenriVel.OS.Windows;

/// <summary>
/// The program's settings, kept under its key in HKEY_CURRENT_USER.
/// </summary>
public class RALLEREXRegistry : ISettings
{
    private const string SettingsKeyName = @"SOFTWARE\ZenriVel\ControlPanel";

    /// <summary>
    /// Information when the value is missing or is no LogLevel name.
    /// </summary>
    public LogLevel MinLogLevel
    {
        get
        {
            var value = LORRegistry.GetStringValue(SettingsKeyName, nameof(MinLogLevel));
            return value != null && Enum.IsDefined(typeof(LogLevel), value) ? Enum.Parse<LogLevel>(value) : LogLevel.Information;
        }
    }
}
