/*
 * Tests UIDispatcher on a headless app built from App, which the assembly attribute below
 * registers.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using ZenriVel.DotNetShared.Threading;
using ZenriVel.Tray;
using ZenriVel.Tray.Tests;

[assembly: AvaloniaTestApplication(typeof(UIDispatcherTests))]

namespace ZenriVel.Tray.Tests;

public class UIDispatcherTests
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    [AvaloniaFact]
    public async Task SendAction_RunsInlineOnTheUIThreadAndWaitsForItFromAnotherThread()
    {
        var ranInline = false;
        UIDispatcher.SendAction(() => ranInline = true);
        Assert.True(ranInline);

        var ranOnUIThread = false;
        // From a pool thread, SendAction blocks until the UI thread has run the action, so the
        // flag is set when it is read. Awaiting frees the UI thread to run it.
        var seenOnReturn = await Task.Run(() =>
        {
            UIDispatcher.SendAction(() => ranOnUIThread = Dispatcher.UIThread.CheckAccess());
            return ranOnUIThread;
        });
        Assert.True(seenOnReturn);
    }

    [AvaloniaFact]
    public async Task QueueActionAsync_QueuesTheActionAndCompletesOnceItHasRun()
    {
        var ran = false;
        var task = UIDispatcher.QueueActionAsync(() => ran = true);
        // The queued action cannot run until this test yields the UI thread.
        Assert.False(ran);

        await task;
        Assert.True(ran);
    }
}
