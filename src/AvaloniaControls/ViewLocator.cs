using HanumanInstitute.MvvmDialogs.Avalonia;

namespace ZenriVel.AvaloniaControls;

/// <summary>
/// Finds the view of a view model by name, as MvvmDialogs' ViewLocatorBase does.
/// </summary>
public class ViewLocator : ViewLocatorBase
{
}
