/*
 * Lists capture devices as adapters, adding the matching OS interface name and IP addresses, and
 * runs a promiscuous live capture on one chosen device that raises an event for each packet.
 * GetAdapters sets each adapter's Id to the device's position in the list, and Start parses that
 * Id back into an index, so an Id only holds while the list order stays the same. One device is
 * held at a time: Start calls Stop first, and Stop or Dispose detach the handler and release the
 * device.
 */
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using ValmeRia.Core;
using SharpPcap;

namespace ValmeRia.Capture;

public sealed class NpcapCaptureService : IPacketCaptureService, IDisposable {
    private ICaptureDevice? device;
    public event EventHandler<CapturedPacket>? PacketCaptured;
    public bool IsCapturing => device?.Started == true;

    public IReadOnlyList<NetworkAdapter> GetAdapters() {
        var interfaces = NetworkInterface.GetAllNetworkInterfaces();
        return CaptureDeviceList.Instance.Select((d, i) => {
            var guid = ExtractGuid(d.Name);
            // Devices whose name has no braced GUID never match an interface, so their name and
            // status come from the device description instead.
            var nic = interfaces.FirstOrDefault(n => guid != null && n.Id.Equals(guid, StringComparison.OrdinalIgnoreCase));
            string? friendly = nic?.Name;
            if (string.IsNullOrWhiteSpace(friendly))
                friendly = string.IsNullOrWhiteSpace(d.Description) ? d.Name : d.Description;
            var addrs = nic == null ? "" : string.Join(", ", nic.GetIPProperties().UnicastAddresses
                .Where(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork || a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                .Select(a => a.Address.ToString()));
            string status = nic != null ? $"{nic.Description} - {nic.OperationalStatus}" : (d.Description ?? "");
            return new NetworkAdapter(i.ToString(), friendly ?? $"Adapter {i + 1}", status, addrs);
        }).ToList();
    }

    private static string? ExtractGuid(string? name) {
        if (string.IsNullOrWhiteSpace(name)) return null;
        // Takes the 36-character hex-and-hyphen run inside braces, and returns null when the name
        // has none.
        var m = Regex.Match(name, @"\{(?<g>[0-9A-Fa-f-]{36})\}");
        return m.Success ? m.Groups["g"].Value : null;
    }

    public void Start(NetworkAdapter adapter) {
        Stop();
        if (!int.TryParse(adapter.Id, out var index) || index < 0 || index >= CaptureDeviceList.Instance.Count)
            throw new InvalidOperationException("The selected adapter is no longer available.");
        device = CaptureDeviceList.Instance[index];
        device.OnPacketArrival += OnPacket;
        // The second argument is a read timeout of 1000 milliseconds.
        device.Open(DeviceModes.Promiscuous, 1000);
        device.StartCapture();
    }

    private void OnPacket(object sender, PacketCapture e) {
        var p = e.GetPacket();
        PacketCaptured?.Invoke(this, new CapturedPacket(p.Timeval.Date.ToLocalTime(), p.Data.Length, p.Data));
    }

    public void Stop() {
        if (device == null) return;
        // Errors from stopping or closing are swallowed so that the handler is always removed and
        // the device field is always cleared.
        try { if (device.Started) device.StopCapture(); } catch { }
        try { device.Close(); } catch { }
        device.OnPacketArrival -= OnPacket;
        device = null;
    }

    public void Dispose() => Stop();
}
