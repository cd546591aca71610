/*
 * Immutable records holding one decoded frame's summary fields and its ordered per-layer groups of
 * text lines.
 */
namespace ValmeRia.App;

internal sealed record DecodedPacket(
    string Protocol,
    string Source,
    string Destination,
    string SourcePort,
    string DestinationPort,
    string Info,
    IReadOnlyList<DetailGroup> Details);

internal sealed record DetailGroup(string Header, IReadOnlyList<string> Lines);
