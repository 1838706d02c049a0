/*
 * Declares a window position service whose implementation takes a logger through its constructor
 * and keeps it in a field.
 */
using Microsoft.Extensions.Logging;

namespace ZenriVel.AvaloniaControls;

public interface IWindowPositionService
{
}

public class WindowPositionService : IWindowPositionService
{
    private readonly ILogger<WindowPositionService> logger;

    public WindowPositionService(ILogger<WindowPositionService> logger)
    {
        this.logger = logger;
    }
}
