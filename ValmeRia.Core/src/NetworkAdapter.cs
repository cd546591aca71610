namespace ValmeRia.Core;

/// <summary>Represents a network interface discovered on the local machine.</summary>
/// <param name="Id">Identifier used to open the adapter.</param>
/// <param name="Name">Human-readable friendly name shown in the UI (e.g. "Ethernet", "Wi-Fi").</param>
/// <param name="Description">Driver / hardware description.</param>
/// <param name="Addresses">IP addresses assigned to the adapter, as display text.</param>
public sealed record NetworkAdapter(string Id, string Name, string Description, string Addresses)
{
    /// <inheritdoc />
    public override string ToString() =>
        string.IsNullOrWhiteSpace(Addresses) ? Name : $"{Name}  ({Addresses})";
}
