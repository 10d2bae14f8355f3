/*
 * Declares a contract that returns the current Wi-Fi network's SSID as text.
 */
namespace WELRIVIA.DependencyServices
{
    public interface IGetWifi
    {
        string GetSSID();
    }
}
