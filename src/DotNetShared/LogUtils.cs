/*
 * Offers one shared instance whose SendErrorToLOR logs an exception with its context text at error
 * level.
 */
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared;

public class LogUtils
{
    public static LogUtils Instance { get; } = new LogUtils();

    public void SendErrorToLOR(ILogger logger, Exception exception, string context)
    {
        logger.LogError(exception, context);
    }
}
