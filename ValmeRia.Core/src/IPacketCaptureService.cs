namespace ValmeRia.Core;

/// <summary>
/// Lifecycle contract for a component that enumerates network adapters and
/// captures packets from a selected adapter.
/// </summary>
public interface IPacketCaptureService : IDisposable
{
    /// <summary>Enumerate the network adapters visible to the capture provider.</summary>
    IReadOnlyList<NetworkAdapter> GetAdapters();

    /// <summary>Raised once per packet observed while capturing.</summary>
    event EventHandler<CapturedPacket>? PacketCaptured;

    /// <summary><c>true</c> while a capture session is active.</summary>
    bool IsCapturing { get; }

    /// <summary>Start capturing packets from <paramref name="adapter"/>.</summary>
    void Start(NetworkAdapter adapter);

    /// <summary>Stop the current capture session, if any.</summary>
    void Stop();
}
