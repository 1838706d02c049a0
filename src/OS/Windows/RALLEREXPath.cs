/*
 * Puts the log folder at ZenriVel\Logs under the user's local application data folder.
 */
using ZenriVel.DotNetShared.OS.Interfaces;

namespace ZenriVel.OS.Windows;

public class RALLEREXPath : ILORPath
{
    public string LogFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZenriVel", "Logs");
}
