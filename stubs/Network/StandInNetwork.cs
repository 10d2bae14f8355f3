// Stand-in for what the app reaches over the network, bound to loopback addresses only and answering
// from a JSON data file: the storage portal's API (getVPN, checkInstaller, registerStorage),
// the remote-access page of a storage by its VPN id, the configuration page of the device at
// the hotspot address, the connectivity-check address (any other path answers 200), and the
// WelriVia devices, which answer DNS-SD PTR queries for _welrivia._tcp.local. with PTR, SRV, TXT
// (the keys vpn, serial and artno that the device has) and A records and serve their own page at
// their IP on port 80 where the machine lets them bind it (a device with "webServer": false serves
// none). Each page ends with a support link.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace StandIn
{
    public sealed class StandInNetwork : IDisposable
    {
        const string Service = "_welrivia._tcp.local.";
        readonly JsonObject _data;
        readonly List<HttpListener> _http = new List<HttpListener>();
        readonly UdpClient _mdns;

        public StandInNetwork(string dataPath, int httpPort, int mdnsPort)
        {
            _data = JsonNode.Parse(File.ReadAllText(dataPath)).AsObject();
            Listen($"http://127.0.0.1:{httpPort}/", null);
            foreach (var device in Items("devices").Where(d => (bool?)d["webServer"] != false))
            {
                try
                {
                    Listen($"http://{(string)device["ip"]}:80/", device);
                }
                catch (HttpListenerException exception)
                {
                    Console.WriteLine($"[network] {(string)device["name"]} serves no page: {exception.Message}");
                }
            }
            _mdns = new UdpClient(new IPEndPoint(IPAddress.Loopback, mdnsPort));
            MdnsPort = ((IPEndPoint)_mdns.Client.LocalEndPoint).Port;
            _ = ServeMdns();
        }

        public int MdnsPort { get; }

        public void Dispose()
        {
            _http.ForEach(listener => listener.Close());
            _mdns.Dispose();
        }

        /// <summary>
        /// Serves the portal and the pages at the address, or, for a device, the device's page.
        /// </summary>
        void Listen(string prefix, JsonNode device)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            _http.Add(listener);
            _ = ServeHttp(listener, device);
        }

        async Task ServeHttp(HttpListener listener, JsonNode device)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                // A server on a network answers after a round trip, never before the request is sent.
                await Task.Delay(50);
                var (status, contentType, answer) = Answer(context.Request, device);
                var body = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        }

        (int Status, string ContentType, string Body) Answer(HttpListenerRequest request, JsonNode device)
        {
            var path = request.Url.AbsolutePath;
            var user = request.QueryString["u"];
            if (device != null)
                return Page((string)device["name"], $"Device {(string)device["serial"]}, logged in as {user}.");
            if (path.TrimEnd('/') == "/api/appv1")
                return (200, "application/json", Portal(request.QueryString).ToJsonString());
            var remoteAccess = Regex.Match(path, "^/RemoteAccess3XPN/([^/]+)/shared/logincheck\\.php$");
            if (remoteAccess.Success)
            {
                var storage = Items("storages").FirstOrDefault(s => (string)s["Vpn"] == remoteAccess.Groups[1].Value);
                return storage == null
                    ? (404, "text/html", "<html><body><h1>Not found</h1><p>No storage under this VPN.</p></body></html>")
                    : Page((string)storage["PlantName"], $"Remote access to {(string)storage["Name"]}, logged in as {user}.");
            }
            if (path == "/shared/logincheck.php")
                return Page("WelriVia configuration", $"Device at the hotspot, logged in as {user}.");
            return (200, "application/json", new JsonObject { ["online"] = true }.ToJsonString());
        }

        static (int, string, string) Page(string heading, string text) =>
            (200, "text/html", $"<html><head><title>{heading}</title></head><body><h1>{heading}</h1><p>{text}</p>" +
                "<p><a href=\"mailto:support@storage-portal.example\">Support</a></p></body></html>");

        JsonObject Portal(System.Collections.Specialized.NameValueCollection query)
        {
            lock (_data)
            {
                if (query["getVPN"] != null)
                {
                    var storage = Items("storages").FirstOrDefault(s => (string)s["code"] == query["getVPN"]);
                    if (storage == null)
                        return new JsonObject { ["Success"] = false };
                    var answer = storage.DeepClone().AsObject();
                    answer.Remove("code");
                    answer["Success"] = true;
                    return answer;
                }

                var installer = Items("installers").FirstOrDefault(i => (string)i["Email"] == query["e"] && (string)i["Password"] == query["p"]);
                if (installer == null)
                    return new JsonObject { ["Success"] = false };
                var certValidUntil = DateTime.Today.AddDays((int)installer["CertValidDays"]);
                var certValid = (bool)installer["CertValid"] && certValidUntil >= DateTime.Today;

                if (query["checkInstaller"] != null)
                    return new JsonObject
                    {
                        ["Success"] = true,
                        ["Partner"] = (string)installer["Partner"],
                        ["CertValid"] = (bool)installer["CertValid"],
                        ["CertValidUntil"] = certValidUntil.ToString("yyyy-MM-dd"),
                        ["FirstName"] = (string)installer["FirstName"],
                        ["LastName"] = (string)installer["LastName"],
                    };

                if (query["registerStorage"] != null)
                {
                    if (!certValid)
                        return new JsonObject { ["Success"] = true, ["CertValid"] = false, ["Register"] = false };
                    var registered = _data["registered"].AsArray();
                    var serial = query["registerStorage"];
                    var isNew = !registered.Any(r => (string)r == serial);
                    if (isNew)
                    {
                        registered.Add(serial);
                        Console.WriteLine($"[portal] registered {serial} for {query["e"]}");
                    }
                    return new JsonObject { ["Success"] = true, ["CertValid"] = true, ["Register"] = isNew };
                }
                return new JsonObject { ["Success"] = false };
            }
        }

        IEnumerable<JsonNode> Items(string name) => _data[name].AsArray();

        async Task ServeMdns()
        {
            while (true)
            {
                UdpReceiveResult query;
                try
                {
                    query = await _mdns.ReceiveAsync();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                if (!AsksForService(query.Buffer))
                    continue;
                foreach (var device in Items("devices"))
                {
                    var answer = DeviceAnswer(device);
                    // Each device's answer goes by unicast straight to the querying endpoint, one
                    // message per device. An mDNS responder on port 5353 multicasts its answers
                    // unless the query asks for a unicast reply.
                    await _mdns.SendAsync(answer, answer.Length, query.RemoteEndPoint);
                }
            }
        }

        /// <summary>
        /// True for a DNS query whose first question is a PTR question for the WelriVia service.
        /// </summary>
        static bool AsksForService(byte[] message)
        {
            // Only the first question is examined, whereas an mDNS responder answers any matching
            // question in the message.
            if (message.Length < 12 || (message[2] & 0x80) != 0 || (message[4] << 8 | message[5]) == 0)
                return false;
            var labels = new List<string>();
            int position = 12;
            while (position < message.Length && message[position] != 0 && position + 1 + message[position] <= message.Length)
            {
                labels.Add(Encoding.UTF8.GetString(message, position + 1, message[position]));
                position += 1 + message[position];
            }
            return position + 3 < message.Length
                && string.Equals(string.Join(".", labels) + ".", Service, StringComparison.OrdinalIgnoreCase)
                && (message[position + 1] << 8 | message[position + 2]) == 12;
        }

        static byte[] DeviceAnswer(JsonNode device)
        {
            var name = (string)device["name"];
            var instance = $"{name}.{Service}";
            var host = new string(name.Select(c => char.IsLetterOrDigit(c) ? char.ToLowerInvariant(c) : '-').ToArray()) + ".local.";
            var message = new List<byte> { 0, 0, 0x84, 0, 0, 0, 0, 1, 0, 0, 0, 3 };
            Record(message, Service, 12, Name(instance));
            Record(message, instance, 33, new byte[] { 0, 0, 0, 0, 0, 80 }.Concat(Name(host)).ToArray());
            Record(message, instance, 16, new[] { "vpn", "serial", "artno" }.Where(key => device[key] != null)
                .SelectMany(key => Text($"{key}={(string)device[key]}")).ToArray());
            Record(message, host, 1, IPAddress.Parse((string)device["ip"]).GetAddressBytes());
            return message.ToArray();
        }

        static void Record(List<byte> message, string name, int type, byte[] data)
        {
            message.AddRange(Name(name));
            // Every record gets a TTL of 120 seconds and class IN without the cache-flush bit.
            // mDNS responders usually give PTR and TXT records 75 minutes and set cache-flush on
            // the unique SRV, TXT and A records.
            message.AddRange(new byte[] { 0, (byte)type, 0, 1, 0, 0, 0, 120, (byte)(data.Length >> 8), (byte)data.Length });
            message.AddRange(data);
        }

        static byte[] Name(string name) =>
            name.TrimEnd('.').Split('.').SelectMany(Text).Append((byte)0).ToArray();

        static byte[] Text(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return bytes.Prepend((byte)bytes.Length).ToArray();
        }
    }
}
