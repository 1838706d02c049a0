/*
 * Builds the main window in code. It holds a check box bound to the program's auto-launch entry
 * and, when ShowLicenseInfo is set, a line that shows the activation's video support. The window
 * sizes itself to this content.
 */
using Avalonia;
using Avalonia.Controls;
using ZenriVel.DotNetShared.OS.Interfaces;
using Res = ZenriVel.DotNetShared.Properties.Resources;

namespace ZenriVel.Tray;

public class MainWindow : Window
{
    public MainWindow(ILORActivation activation)
    {
        // Made with the program's own path, which also upgrades an old Run entry.
        var autoLaunch = new AutoLaunch(Environment.ProcessPath!);
        var autoLaunchBox = new CheckBox { Content = Res.StartWithWindows, IsChecked = autoLaunch.IsSet };
        autoLaunchBox.IsCheckedChanged += (_, _) =>
        {
            // Each toggle writes the entry at once; a null IsChecked counts as off.
            if (autoLaunchBox.IsChecked == true)
            {
                autoLaunch.SetAutolaunch();
            }
            else
            {
                autoLaunch.UnsetAutolaunch();
            }
        };

        var panel = new StackPanel { Margin = new Thickness(16), Spacing = 12 };
        panel.Children.Add(autoLaunchBox);
        if (Services.ServiceRegistry.ShowLicenseInfo)
        {
            panel.Children.Add(new TextBlock
            {
                Text = string.Format(Res.LicenseInfo, YesNo(activation.SupportsVideo), YesNo(activation.SupportsFullScreenVideo)),
            });
        }

        Title = Res.MainWindowTitle;
        SizeToContent = SizeToContent.WidthAndHeight;
        Content = panel;
    }

    private static string YesNo(bool value) => value ? Res.Yes : Res.No;
}
