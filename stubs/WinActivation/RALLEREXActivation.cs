// Stand-in for the product's licence activation, which is not part of this project and can't be
// had. It always refuses: no video and no full-screen video, whatever the key, setting, switch or
// date. The media window then stays hidden and never goes full screen; sound still plays.
using ZenriVel.DotNetShared.OS.Interfaces;

namespace ZenriVel.WinActivation;

public class RALLEREXActivation : ILORActivation
{
    public bool SupportsVideo => false;

    public bool SupportsFullScreenVideo => false;
}
