/*
 * Declares the theme service interface and a class that implements it, both without members.
 */
namespace ZenriVel.AvaloniaControls;

public interface IThemeService
{
}

public class ThemeService : IThemeService
{
}
