using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared.OS.Interfaces;

public interface ISettings
{
    LogLevel MinLogLevel { get; }
}

public interface ILORPath
{
    /// <summary>
    /// The folder that the log files are written to.
    /// </summary>
    string LogFolder { get; }
}

public interface ILORActivation
{
    bool SupportsVideo { get; }

    bool SupportsFullScreenVideo { get; }
}

public interface IPostInstall
{
}

public interface IAppService
{
}
