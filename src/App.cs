/*
 * Starts the Avalonia app with the Fluent theme. Under a classic desktop lifetime it takes the
 * media player and activation from Global.Services, so Global.Init must have run before the
 * framework finishes initializing.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Themes.Fluent;
using Microsoft.Extensions.DependencyInjection;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.OS.Interfaces;

namespace ZenriVel.Tray;

public class App : Application
{
    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Resolved here so that the player and its window exist before any command comes.
            var mediaPlayer = Global.Services.GetRequiredService<ILorMediaPlayer>();
            desktop.MainWindow = new MainWindow(Global.Services.GetRequiredService<ILORActivation>());
            // The handler holds on to the player resolved above, so that same instance is closed
            // when the desktop lifetime exits.
            desktop.Exit += (_, _) => mediaPlayer.ProgramClose();
        }
        base.OnFrameworkInitializationCompleted();
    }
}
