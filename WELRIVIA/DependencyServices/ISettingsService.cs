/*
 * Declares a one-method contract that callers invoke to open settings.
 */
namespace WELRIVIA.DependencyServices
{
    public interface ISettingsService
    {
        void OpenSettings();
    }
}
