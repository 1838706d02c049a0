/*
 * Declares AviFrameGrabber in the AVI video namespace, without members.
 */
namespace ZenriVel.OS.Windows.Video.AVI;

public class AviFrameGrabber
{
}
