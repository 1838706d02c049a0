using Avalonia.Threading;

namespace ZenriVel.DotNetShared.Threading;

public enum UIDispatcherPriority
{
    Normal,
}

/// <summary>
/// Runs work on the UI thread, the thread that the Avalonia app runs on.
/// </summary>
public static class UIDispatcher
{
    /// <summary>
    /// Runs the action on the UI thread and returns once it has run; on that thread it runs inline.
    /// </summary>
    public static void SendAction(Action action, UIDispatcherPriority priority = UIDispatcherPriority.Normal)
    {
        if (Dispatcher.UIThread.CheckAccess())
        {
            action();
            return;
        }
        Dispatcher.UIThread.Invoke(action, ToDispatcherPriority(priority));
    }

    /// <summary>
    /// Queues the action on the UI thread; the task completes once it has run.
    /// </summary>
    public static Task QueueActionAsync(Action action)
    {
        return Dispatcher.UIThread.InvokeAsync(action, DispatcherPriority.Normal).GetTask();
    }

    private static DispatcherPriority ToDispatcherPriority(UIDispatcherPriority priority) => priority switch
    {
        UIDispatcherPriority.Normal => DispatcherPriority.Normal,
        _ => throw new ArgumentOutOfRangeException(nameof(priority)),
    };
}
