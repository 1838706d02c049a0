namespace ZenriVel.OS.Windows;

/// <summary>
/// Keeps the frame reader type for each video file extension.
/// </summary>
public class FrameGrabber
{
    private readonly Dictionary<string, Type> grabberTypes = new(StringComparer.OrdinalIgnoreCase);

    public static FrameGrabber Instance { get; } = new FrameGrabber();

    public void Register(string extension, Type grabberType)
    {
        grabberTypes[extension] = grabberType;
    }
}
