namespace ZenriVel.Tray.Services;

public static class ServiceRegistry
{
    /// <summary>
    /// Whether the main window shows the licence information; the -hidelic switch turns it off.
    /// </summary>
    public static bool ShowLicenseInfo { get; set; } = true;
}
