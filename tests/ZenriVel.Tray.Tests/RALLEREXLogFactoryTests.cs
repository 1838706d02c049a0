/*
 * Checks that a factory made with a Warning minimum writes a warning to the one file it makes in a
 * fresh temporary folder, but not an information message.
 */
using Microsoft.Extensions.Logging;
using ZenriVel.DotNetShared;
using ZenriVel.DotNetShared.OS.Interfaces;

namespace ZenriVel.Tray.Tests;

public class RALLEREXLogFactoryTests
{
    [Fact]
    public void Create_WritesMessagesAtOrAboveTheMinimumLevelToAFileInTheLogFolder()
    {
        // A new GUID-named folder means Single below sees only this run's log file.
        var logFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        var logFactory = RALLEREXLogFactory.Create(new TempLogPath(logFolder), LogLevel.Warning).LogFactory;
        var logger = logFactory.CreateLogger<RALLEREXLogFactoryTests>();

        logger.LogInformation("below the minimum");
        logger.LogWarning("at the minimum");
        // Disposing flushes the file.
        logFactory.Dispose();

        var text = File.ReadAllText(Directory.GetFiles(logFolder).Single());
        // Deleting before the asserts leaves no files behind when an assert fails.
        Directory.Delete(logFolder, true);
        Assert.Contains("at the minimum", text);
        Assert.DoesNotContain("below the minimum", text);
    }

    private class TempLogPath(string logFolder) : ILORPath
    {
        public string LogFolder => logFolder;
    }
}
