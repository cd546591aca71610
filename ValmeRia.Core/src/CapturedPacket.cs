namespace ValmeRia.Core;

/// <summary>Represents a single packet captured from a network adapter.</summary>
/// <param name="Timestamp">Time the packet was observed by the capture device.</param>
/// <param name="Length">Length in bytes as reported by the capture device.</param>
/// <param name="Data">Captured bytes.</param>
public sealed record CapturedPacket(DateTime Timestamp, int Length, byte[] Data);
