// Stand-in for Zeroconf (not served here): ResolveAsync sends a DNS-SD PTR query over UDP to the
// address in the setting WELRIVIA_MDNS_ADDRESS (default the mDNS group 224.0.0.251:5353) and
// builds its hosts from the PTR, SRV, TXT and A answers that arrive within the scan time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Zeroconf
{
    public interface IZeroconfHost
    {
        string DisplayName { get; }
        /// <summary>
        /// Holds only the first A record's address, while Zeroconf's own host also has an Id and an
        /// IPAddresses list of every address.
        /// </summary>
        string IPAddress { get; }
        IReadOnlyDictionary<string, IService> Services { get; }
    }

    /// <summary>
    /// Carries only the TXT properties, while Zeroconf's own service also gives its name, port and
    /// TTL.
    /// </summary>
    public interface IService
    {
        IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; }
    }

    public static class ZeroconfResolver
    {
        const int TypeA = 1, TypePtr = 12, TypeTxt = 16, TypeSrv = 33;

        /// <summary>
        /// The iOS workaround applies on iOS alone, and this is not iOS.
        /// </summary>
        public static bool IsiOSWorkaroundEnabled => false;

        public static Task<IReadOnlyList<string>> GetiOSDomains() =>
            throw new PlatformNotSupportedException("The browse domains are read on iOS only.");

        public static IReadOnlyList<string> GetiOSInfoPlistServices(string domain = null) =>
            throw new PlatformNotSupportedException("Info.plist services exist on iOS only.");

        public static Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime = default) =>
            ResolveAsync(new[] { protocol }, scanTime);

        /// <summary>
        /// Sends each query once, to one endpoint, with no retry, while Zeroconf's own ResolveAsync
        /// also takes a retry count, a retry delay, a per-host callback and a cancellation token.
        /// </summary>
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(IEnumerable<string> protocols, TimeSpan scanTime = default)
        {
            if (scanTime == default)
                scanTime = TimeSpan.FromSeconds(2);
            var address = (Environment.GetEnvironmentVariable("WELRIVIA_MDNS_ADDRESS") ?? "224.0.0.251:5353").Split(':');
            var target = new IPEndPoint(System.Net.IPAddress.Parse(address[0]), int.Parse(address[1]));
            var records = new List<Record>();

            using (var udp = new UdpClient(AddressFamily.InterNetwork))
            {
                foreach (var protocol in protocols)
                {
                    var query = Query(protocol);
                    await udp.SendAsync(query, query.Length, target);
                }
                var until = DateTime.UtcNow + scanTime;
                while (until > DateTime.UtcNow)
                {
                    var receive = udp.ReceiveAsync();
                    if (await Task.WhenAny(receive, Task.Delay(until - DateTime.UtcNow)) != receive)
                        break;
                    try
                    {
                        records.AddRange(Answers(receive.Result.Buffer));
                    }
                    catch (Exception ex) when (ex is IndexOutOfRangeException || ex is ArgumentException || ex is FormatException)
                    {
                        // A message that isn't well-formed DNS is skipped, as on a real network.
                    }
                }
            }

            var hosts = new List<IZeroconfHost>();
            foreach (var protocol in protocols.Select(Normalize))
            {
                var instances = records.Where(r => r.Type == TypePtr && Same(r.Name, protocol)).Select(r => r.Text).Distinct(StringComparer.OrdinalIgnoreCase);
                foreach (var instance in instances)
                {
                    var hostName = records.FirstOrDefault(r => r.Type == TypeSrv && Same(r.Name, instance))?.Text ?? instance;
                    var properties = records.Where(r => r.Type == TypeTxt && Same(r.Name, instance))
                        .Select(r => (IReadOnlyDictionary<string, string>)r.Properties).ToList();
                    hosts.Add(new Host
                    {
                        DisplayName = instance.EndsWith("." + protocol, StringComparison.OrdinalIgnoreCase) ? instance.Substring(0, instance.Length - protocol.Length - 1) : instance,
                        IPAddress = records.FirstOrDefault(r => r.Type == TypeA && Same(r.Name, hostName))?.Text,
                        Services = new Dictionary<string, IService> { [protocol] = new Service { Properties = properties } },
                    });
                }
            }
            return hosts;
        }

        static string Normalize(string name) => name.EndsWith(".") ? name : name + ".";

        static bool Same(string a, string b) => string.Equals(Normalize(a), Normalize(b), StringComparison.OrdinalIgnoreCase);

        static byte[] Query(string name)
        {
            var message = new List<byte> { 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0 };
            foreach (var label in Normalize(name).TrimEnd('.').Split('.'))
            {
                var bytes = Encoding.UTF8.GetBytes(label);
                message.Add((byte)bytes.Length);
                message.AddRange(bytes);
            }
            message.AddRange(new byte[] { 0, 0, TypePtr, 0, 1 });
            return message.ToArray();
        }

        static IEnumerable<Record> Answers(byte[] message)
        {
            int position = 12;
            int questions = message[4] << 8 | message[5];
            int answers = (message[6] << 8 | message[7]) + (message[8] << 8 | message[9]) + (message[10] << 8 | message[11]);
            for (int i = 0; i < questions; i++)
            {
                ReadName(message, ref position);
                position += 4;
            }
            var records = new List<Record>();
            for (int i = 0; i < answers; i++)
            {
                var record = new Record { Name = ReadName(message, ref position), Type = message[position] << 8 | message[position + 1] };
                int length = message[position + 8] << 8 | message[position + 9];
                int data = position + 10;
                position = data + length;
                if (position > message.Length)
                    throw new FormatException("Record runs past the end of the message");
                switch (record.Type)
                {
                    case TypePtr:
                        record.Text = ReadName(message, ref data);
                        break;
                    case TypeSrv:
                        data += 6;
                        record.Text = ReadName(message, ref data);
                        break;
                    case TypeA:
                        record.Text = new IPAddress(new ArraySegment<byte>(message, data, 4).ToArray()).ToString();
                        break;
                    case TypeTxt:
                        while (data < position)
                        {
                            var entry = Encoding.UTF8.GetString(message, data + 1, message[data]);
                            data += 1 + message[data];
                            var split = entry.IndexOf('=');
                            if (split > 0)
                                record.Properties[entry.Substring(0, split)] = entry.Substring(split + 1);
                        }
                        break;
                    default:
                        continue;
                }
                records.Add(record);
            }
            return records;
        }

        static string ReadName(byte[] message, ref int position)
        {
            var labels = new List<string>();
            int current = position, jumps = 0;
            bool jumped = false;
            while (message[current] != 0)
            {
                if ((message[current] & 0xC0) == 0xC0)
                {
                    if (!jumped)
                        position = current + 2;
                    jumped = true;
                    if (++jumps > 32)
                        throw new FormatException("Name pointers loop");
                    current = (message[current] & 0x3F) << 8 | message[current + 1];
                    continue;
                }
                labels.Add(Encoding.UTF8.GetString(message, current + 1, message[current]));
                current += 1 + message[current];
            }
            if (!jumped)
                position = current + 1;
            return string.Join(".", labels) + ".";
        }

        class Record
        {
            public string Name;
            public int Type;
            public string Text;
            public Dictionary<string, string> Properties = new Dictionary<string, string>();
        }

        class Host : IZeroconfHost
        {
            public string DisplayName { get; set; }
            public string IPAddress { get; set; }
            public IReadOnlyDictionary<string, IService> Services { get; set; }
        }

        class Service : IService
        {
            public IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; set; }
        }
    }
}
