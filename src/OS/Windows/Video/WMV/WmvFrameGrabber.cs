/*
 * Declares WmvFrameGrabber in the WMV video namespace, without members.
 */
namespace ZenriVel.OS.Windows.Video.WMV;

public class WmvFrameGrabber
{
}
