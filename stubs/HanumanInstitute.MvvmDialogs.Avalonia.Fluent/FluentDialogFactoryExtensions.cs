// Stand-in for HanumanInstitute.MvvmDialogs.Avalonia.Fluent, which NuGet does not serve here.
// Nothing in the project opens a message box, so AddFluent adds no Fluent dialogs and hands back
// the factory it was called on.
namespace HanumanInstitute.MvvmDialogs.Avalonia.Fluent;

public enum FluentMessageBoxType
{
    TaskDialog,
}

public static class FluentDialogFactoryExtensions
{
    public static IDialogFactory AddFluent(this IDialogFactory factory, FluentMessageBoxType messageBoxType)
    {
        return factory;
    }
}
