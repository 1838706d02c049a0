using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared;

/// <summary>
/// The program's service provider and log factory, set once at start.
/// </summary>
public static class Global
{
    public static IServiceProvider Services { get; private set; } = null!;

    public static ILoggerFactory LogFactory { get; private set; } = null!;

    public static bool IsInitialized { get; private set; }

    public static void Init(IServiceProvider services)
    {
        Services = services;
        LogFactory = services.GetRequiredService<ILoggerFactory>();
        // Set last, so that a failure above leaves the program without a logger to use.
        IsInitialized = true;
    }
}
