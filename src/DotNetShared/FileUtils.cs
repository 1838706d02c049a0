/*
 * Creates the folder a file path lies in; a bare file name creates nothing.
 */
namespace ZenriVel.DotNetShared;

public static class FileUtils
{
    public static void CreateDirectoryForFile(string filePath)
    {
        var directory = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }
}
