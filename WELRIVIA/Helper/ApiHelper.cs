/*
 * Calls the storage portal web API over one HttpClient; the portal address comes from an
 * environment variable, with a built-in fallback. Every request goes through GetAsync, which turns
 * a thrown request error into null, so callers handle an exception and a non-success status the
 * same way. GetVPN and CheckInstaller show an error popup and return null when they fail, while
 * RegisterDevice returns an empty result object instead. Answers are parsed from JSON with
 * Newtonsoft, and CheckConnectivity only asks whether a fixed page answers with success.
 */
using WELRIVIA.PopUps;
using WELRIVIA.Resources;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace WELRIVIA.Helper
{
    public class ApiHelper
    {
        /// <summary>
        /// One client serves every request this helper makes, rather than a new one per call.
        /// </summary>
        private readonly HttpClient client;
        /// <summary>
        /// Portal endpoint; each request adds its action and arguments to this single address as
        /// query parameters.
        /// </summary>
        private readonly string apiBaseUrl = Environment.GetEnvironmentVariable("WELRIVIA_PORTAL_URL") ?? "https://storage-portal.example/api/appv1";
        /// <summary>
        /// Address requested only to test internet access; it can be overridden by an environment
        /// variable.
        /// </summary>
        private readonly string connectivityCheckUrl = Environment.GetEnvironmentVariable("WELRIVIA_CONNECTIVITY_URL") ?? "https://www.google.de";

        public ApiHelper()
        {
            client = new HttpClient();
        }

        /// <summary>
        /// Looks up the data for a scanned QR code. It returns null when the request fails, the
        /// JSON is unreadable, or the reply's Success is false, and shows a popup only in the first
        /// two cases.
        /// </summary>
        public async Task<StorageData> GetVPN(string qrCodeResult)
        {
            // The code is escaped, so it reaches the server as scanned, '%' included.
            var response = await GetAsync($"{apiBaseUrl}?getVPN={Uri.EscapeDataString(qrCodeResult)}");
            // Both a null response (the request threw) and a non-2xx status land here, because
            // null compared with true is not true.
            if (response?.IsSuccessStatusCode != true)
            {
                await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_ServerNotAvailable), true);
                return null;
            }

            StorageData data = null;
            try
            {
                data = JsonConvert.DeserializeObject<StorageData>(await response.Content.ReadAsStringAsync());
            }
            catch
            {
                await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_Unknown), true);
                return null;
            }

            // A server-reported failure returns null without a popup, unlike the two cases above.
            if (data == null || !data.Success) return null;
            return data;
        }

        /// <summary>
        /// Checks an installer's e-mail and portal password with the portal. On success it copies
        /// the returned fields onto the object passed in and returns that same object; on any
        /// failure it shows a popup and returns null.
        /// </summary>
        public async Task<InstallerData> CheckInstaller(InstallerData installerData)
        {
            // A null e-mail or password is sent as an empty string instead of making the escaping
            // call throw.
            var response = await GetAsync($"{apiBaseUrl}?checkInstaller=true&e={Uri.EscapeDataString(installerData.Email ?? string.Empty)}&p={Uri.EscapeDataString(installerData.PortalPassword ?? string.Empty)}");
            if (response?.IsSuccessStatusCode != true)
            {
                await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_ServerNotAvailable), true);
                return null;
            }

            try
            {
                var newData = JsonConvert.DeserializeObject<InstallerData>(await response.Content.ReadAsStringAsync());

                // Here a reply with Success false gets a popup too, unlike in GetVPN.
                if (newData == null || !newData.Success)
                {
                    await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_Unknown), true);
                    return null;
                }
                else
                {
                    // The caller's object is changed in place: Email and PortalPassword stay as
                    // given, and only the fields the server supplies are overwritten.
                    installerData.Partner = newData.Partner;
                    installerData.CertValid = newData.CertValid;
                    installerData.CertValidUntil = newData.CertValidUntil;
                    installerData.FirstName = newData.FirstName;
                    installerData.LastName = newData.LastName;
                    installerData.Success = newData.Success;
                    return installerData;
                }
            }
            catch
            {
                await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_Unknown), true);
                return null;
            }
        }

        /// <summary>
        /// Never returns null: on HTTP failure or an unreadable answer callers get an empty result
        /// object, which they must treat as not registered.
        /// </summary>
        public async Task<RegisterDeviceData> RegisterDevice(InstallerData installerData, string deviceSerialNumber)
        {
            var response = await GetAsync($"{apiBaseUrl}?registerStorage={Uri.EscapeDataString(deviceSerialNumber)}&e={Uri.EscapeDataString(installerData.Email ?? string.Empty)}&p={Uri.EscapeDataString(installerData.PortalPassword ?? string.Empty)}");
            // Created before the request so that every failure path can return it.
            RegisterDeviceData data = new RegisterDeviceData();

            if (response?.IsSuccessStatusCode != true)
            {
                await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_ServerNotAvailable), true);
                return data;
            }

            try
            {
                // A parse failure shows an error and an empty or null body gives no object, both
                // leaving the empty one.
                data = JsonConvert.DeserializeObject<RegisterDeviceData>(await response.Content.ReadAsStringAsync()) ?? data;
            }
            catch
            {
                await PopupNavigation.Instance.PushAsync(new ErrorPopUp(Localization.Error_Unknown), true);
            }

            return data;
        }

        /// <summary>
        /// Null when the request can't be made, such as with no network or the address unreachable, so callers
        /// report it as a failed request.
        /// </summary>
        private async Task<HttpResponseMessage> GetAsync(string url)
        {
            try
            {
                return await client.GetAsync(url);
            }
            catch (Exception)
            {
                // Every exception type is caught here, so a timeout also yields null.
                return null;
            }
        }

        /// <summary>
        /// True only when the check address answers with a 2xx status; an unreachable address or an
        /// error status gives false.
        /// </summary>
        public async Task<bool> CheckConnectivity()
        {
            var response = await GetAsync(connectivityCheckUrl);
            return response?.IsSuccessStatusCode == true;
        }
    }
}
