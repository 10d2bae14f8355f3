/*
 * Declares a one-method contract that callers use to clear cookies.
 */
namespace WELRIVIA.DependencyServices
{
    public interface IClearCookies
    {
        void ClearAllCookies();
    }
}
