/*
 * Starts the tray application. If another process with the same name is running, it passes that
 * process's main window handle to SingleInstanceHelper.Activate and returns. Otherwise it reads
 * the -hidelic flag, builds a host whose service provider goes to Global.Init, registers frame
 * grabbers for .wmv and .avi, and then runs the Avalonia desktop lifetime. Each service is a
 * singleton, and several are built by factories from earlier registrations, so settings and paths
 * feed the shared log factory. An exception is logged or written to standard error and sets exit
 * code 1.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Logging;
using HanumanInstitute.MvvmDialogs;
using HanumanInstitute.MvvmDialogs.Avalonia;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using HanumanInstitute.MvvmDialogs.Avalonia.Fluent;
using ZenriVel.AvaloniaControls;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.OS.Interfaces;
using ZenriVel.OS.Windows;
using ZenriVel.OS.Windows.Video.AVI;
using ZenriVel.OS.Windows.Video.WMV;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace ZenriVel.Tray;

class Program
{
    /// <summary>
    /// The UI thread runs in a single-threaded apartment, which Windows COM-based features such as
    /// clipboard and drag-and-drop need.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        try
        {
            var currentProcess = Process.GetCurrentProcess();
            // Any other process with exactly the same name counts, ignoring this process's own Id,
            // so a second launch finds the first and returns without starting a UI.
            var runningProcess = Process.GetProcesses()
                .Where(process => process.Id != currentProcess.Id &&
                                  process.ProcessName.Equals(currentProcess.ProcessName, StringComparison.Ordinal)).FirstOrDefault();

            if (runningProcess != null)
            {
                SingleInstanceHelper.Activate(runningProcess.MainWindowHandle);
                return;
            }

            // The match is exact but ignores case, so "-HIDELIC" turns off license info while
            // "/hidelic" does not.
            if (args.Any(a => a.Equals("-hidelic", StringComparison.OrdinalIgnoreCase)))
                Services.ServiceRegistry.ShowLicenseInfo = false;

            // Only the provider is kept; the host is built but never started, so hosted services
            // do not run.
            Global.Init(Host
                .CreateDefaultBuilder()
                .ConfigureServices((services) =>
                {
                    services.AddSingleton<ISettings, RALLEREXRegistry>();
                    services.AddSingleton<IPostInstall, PostInstall>();
                    services.AddSingleton<ILORPath, RALLEREXPath>();
                    // Created on first request from the path service and the minimum log level
                    // that settings hold at that moment.
                    services.AddSingleton<RALLEREXLogFactory>(sp => RALLEREXLogFactory.Create(sp.GetRequiredService<ILORPath>(), sp.GetRequiredService<ISettings>().MinLogLevel));
                    // Resolving through RALLEREXLogFactory means every ILoggerFactory consumer
                    // shares the one factory it holds.
                    services.AddSingleton<ILoggerFactory>(sp => sp.GetRequiredService<RALLEREXLogFactory>().LogFactory);
                    services.AddSingleton<ILORActivation, WinActivation.RALLEREXActivation>();
                    services.AddSingleton<IAppService, WinAppService>(); // Use default Windows implementation
                    services.AddSingleton<ILorMediaPlayer, MediaPlayerManager>(); // Add a LorMediaPlayer

                    services.AddSingleton<IThemeService, ThemeService>();
                    services.AddSingleton<IWindowPositionService>(sp =>
                        new WindowPositionService(
                            sp.GetRequiredService<ILoggerFactory>().CreateLogger<WindowPositionService>()
                        ));

                    // Built once on first request; the dialog factory uses Fluent task-dialog
                    // message boxes, and the manager logs through the shared factory.
                    services.AddSingleton<IDialogService>(sp =>
                    {
                        var viewLocator = new ViewLocator();
                        var logger = sp.GetRequiredService<ILoggerFactory>().CreateLogger<DialogManager>();
                        var dialogManager = new DialogManager(
                            viewLocator: viewLocator,
                            dialogFactory: new DialogFactory().AddFluent(FluentMessageBoxType.TaskDialog),
                            logger: logger
                        );
                        return new DialogService(dialogManager);
                    });
                })
                .Build()
                .Services);

            // Registered before the Avalonia app starts, so the extension-to-grabber mapping
            // exists before the UI runs.
            FrameGrabber.Instance.Register(".wmv", typeof(WmvFrameGrabber));
            FrameGrabber.Instance.Register(".avi", typeof(AviFrameGrabber));

            // Create the Avalonia AppBuilder and start classic desktop lifetime.
            BuildAvaloniaApp()
                .StartWithClassicDesktopLifetime(args);
        }
        catch (Exception ex)
        {

            // A failure before Global.Init completes has no logger, so it goes to standard error.
            if (Global.IsInitialized)
            {
                Global.LogFactory.CreateLogger<Program>().LogCritical(ex, "Uncaught exception");
            }
            else
            {
                Console.Error.WriteLine(ex);
            }
            // A nonzero exit code marks the run as failed to whatever launched the process.
            Environment.ExitCode = 1;

            // Closes a main window only if an Avalonia desktop lifetime already exists; the
            // null-conditional checks cover failures before any application was created.
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime classic)
                classic.MainWindow?.Close();
        }
    }

    /// <summary>
    /// Builds the Avalonia application.
    /// </summary>
    /// <returns>A configured AppBuilder.</returns>
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>()
            .UsePlatformDetect() // Automatically choose the best rendering backend.
            .WithInterFont()
            .LogToTrace(LogEventLevel.Warning); // Only log Avalonia warnings and errors

}
