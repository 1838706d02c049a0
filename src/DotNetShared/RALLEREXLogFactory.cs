using Microsoft.Extensions.Logging;
using ZenriVel.DotNetShared.OS.Interfaces;

namespace ZenriVel.DotNetShared;

/// <summary>
/// Holds the program's one log factory, which writes a dated log file in the log folder.
/// </summary>
public sealed class RALLEREXLogFactory
{
    private RALLEREXLogFactory(ILoggerFactory logFactory)
    {
        LogFactory = logFactory;
    }

    public ILoggerFactory LogFactory { get; }

    public static RALLEREXLogFactory Create(ILORPath path, LogLevel minLogLevel)
    {
        return new RALLEREXLogFactory(LoggerFactory.Create(builder => builder
            .SetMinimumLevel(minLogLevel)
            .AddFile(Path.Combine(path.LogFolder, "ZenriVelControlPanel-{Date}.log"), minLogLevel)));
    }
}
