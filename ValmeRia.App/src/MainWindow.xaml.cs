/*
 * Runs a WPF packet-capture window. The capture service's PacketCaptured event is handed to the UI
 * thread with Dispatcher.Invoke, where each packet is decoded, appended to a bounded row
 * collection and fed to a TCP stream tracker. The rows back a filtered default view for the packet
 * grid. The TCP conversation list, the extracted HTTP objects and the traffic summary are rebuilt
 * from the tracker and rows every tenth packet while capturing, and on every packet otherwise.
 * Settings loaded at construction supply the row limit, preferred adapter and dialog folders. PCAP
 * files are written from the stored rows and loaded back through the same AddPacket path.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ValmeRia.Capture;
using ValmeRia.Core;

namespace ValmeRia.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// One capture service serves the window's whole lifetime; it is stopped in MainWindow_Closing
    /// and disposed in the Closed handler.
    /// </summary>
    private readonly IPacketCaptureService capture = new NpcapCaptureService();
    /// <summary>
    /// Stored packets in arrival order. Once settings.MaxStoredPackets is exceeded the oldest row
    /// is removed, so this holds a sliding window of the newest packets.
    /// </summary>
    private readonly ObservableCollection<Row> rows = new();
    private readonly TcpStreamTracker tcpStreams = new();
    /// <summary>
    /// Replaced as a whole by each RefreshHttpFiles call; the traffic summary counts this full
    /// list, not the search-filtered items shown in the grid.
    /// </summary>
    private List<HttpFileObject> httpFiles = new();
    private readonly AppSettings settings = AppSettings.Load();
    private ICollectionView? packetView;
    /// <summary>
    /// Packets added since the last Clear or PCAP open, and also the number given to each new row.
    /// Trimming rows never lowers it: with a limit of 1000, after 1500 packets count is 1500 while
    /// rows holds packets 501 to 1500.
    /// </summary>
    private long count;
    /// <summary>
    /// Counts packets since the last stream, HTTP and summary rebuild, so those rebuilds run only
    /// on every tenth packet during live capture.
    /// </summary>
    private int uiRefreshCounter;

    public MainWindow()
    {
        InitializeComponent();
        Packets.ItemsSource = rows;
        // The default view is shared with the grid bound to rows. Each Refresh calls FilterPacket
        // on every stored row, and the grid shows only the rows it accepts.
        packetView = CollectionViewSource.GetDefaultView(rows);
        packetView.Filter = FilterPacket;
        capture.PacketCaptured += Capture_PacketCaptured;
        // Adapters are listed only after the window has loaded, so the combo box and status text
        // exist when they are filled.
        Loaded += (_, _) => RefreshAdapters();
        Closing += MainWindow_Closing;
        Closed += (_, _) => capture.Dispose();
    }

    private void RefreshAdapters()
    {
        try
        {
            var adapters = capture.GetAdapters();
            Adapters.ItemsSource = adapters;
            if (adapters.Count > 0)
            {
                // Each adapter is paired with its index so the one named in settings can be
                // selected. When nothing matches, FirstOrDefault returns a default tuple whose
                // Adapter is null, and the first adapter is chosen instead.
                var preferred = adapters.Select((a, i) => (Adapter: a, Index: i))
                    .FirstOrDefault(x => x.Adapter.Name.Equals(settings.PreferredAdapterName, StringComparison.OrdinalIgnoreCase));
                Adapters.SelectedIndex = preferred.Adapter is null ? 0 : preferred.Index;
            }
            StatusText.Text = adapters.Count == 0 ? "No Npcap capture adapters found. Install Npcap and restart the application." : $"{adapters.Count} capture adapter(s) found";
        }
        catch (Exception ex)
        {
            StatusText.Text = "Npcap is unavailable";
            MessageBox.Show("Unable to enumerate capture adapters. Make sure Npcap is installed.\n\n" + ex.Message, "LordeNo Sniffer", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// Dispatcher.Invoke blocks the raising thread until AddPacket has finished on the UI thread,
    /// so packets are added one at a time in delivery order.
    /// </summary>
    private void Capture_PacketCaptured(object? s, CapturedPacket p) => Dispatcher.Invoke(() => AddPacket(p));

    private void AddPacket(CapturedPacket p)
    {
        count++;
        var decoded = PacketDecoder.Decode(p.Data);
        rows.Add(new Row(count, p.Timestamp.ToString("HH:mm:ss.fff"), p.Length, decoded.Source, decoded.Destination, decoded.Protocol, decoded.SourcePort, decoded.DestinationPort, decoded.Info, p.Data, decoded, p.Timestamp));
        // Each add exceeds the limit by at most one, so removing one row is enough here; a lowered
        // limit is handled in Settings_Click.
        if (rows.Count > settings.MaxStoredPackets) rows.RemoveAt(0);
        // The tracker gets every packet. Removing a row from rows does not touch the tracker, so
        // conversations can still include bytes from rows that have been trimmed.
        tcpStreams.Add(p.Data, p.Timestamp);
        uiRefreshCounter++;
        // During live capture the costly rebuilds run on the 10th, 20th, 30th packet, and so on.
        // When capture is not running, as during a PCAP load, they run after every packet.
        if (!capture.IsCapturing || uiRefreshCounter >= 10)
        {
            uiRefreshCounter = 0;
            RefreshStreams();
            RefreshHttpFiles();
            UpdateTrafficSummary();
        }
        // Refresh re-runs the filter over all stored rows, so this cost grows with the row limit
        // on every packet.
        packetView?.Refresh();
        UpdateCounts();
    }

    /// <summary>
    /// A row is shown only if it passes every non-empty criterion. Address and search are
    /// case-insensitive substring matches, but the port must equal the text exactly, so "80" does
    /// not match "8080".
    /// </summary>
    private bool FilterPacket(object item)
    {
        if (item is not Row r) return false;
        // The protocol text comes from the ComboBoxItem content. The decoder names DNS and HTTP in
        // Info, not Protocol, so an item matches either of the two.
        var protocol = (ProtocolFilter.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "All";
        if (protocol != "All" && !r.Protocol.Equals(protocol, StringComparison.OrdinalIgnoreCase) && !r.Info.Equals(protocol, StringComparison.OrdinalIgnoreCase)) return false;
        var address = AddressFilter.Text.Trim();
        if (address.Length > 0 && !r.Source.Contains(address, StringComparison.OrdinalIgnoreCase) && !r.Destination.Contains(address, StringComparison.OrdinalIgnoreCase)) return false;
        var port = PortFilter.Text.Trim();
        if (port.Length > 0 && r.SourcePort != port && r.DestinationPort != port) return false;
        var search = SearchFilter.Text.Trim();
        // The fields are joined with spaces and searched as one string, so a term can span fields:
        // "TCP 443" matches a TCP row whose source port is 443.
        if (search.Length > 0 && !$"{r.Source} {r.Destination} {r.Protocol} {r.SourcePort} {r.DestinationPort} {r.Info}".Contains(search, StringComparison.OrdinalIgnoreCase)) return false;
        return true;
    }

    private void ApplyFilter_Click(object s, RoutedEventArgs e)
    {
        // Ignores clicks that arrive before the window has loaded; after that, it re-filters the
        // view and updates the counts.
        if (!IsLoaded) return;
        packetView?.Refresh();
        UpdateCounts();
    }

    private void Filter_KeyUp(object s, System.Windows.Input.KeyEventArgs e)
    {
        packetView?.Refresh();
        UpdateCounts();
    }

    private void ClearFilter_Click(object s, RoutedEventArgs e)
    {
        ProtocolFilter.SelectedIndex = 0;
        AddressFilter.Clear();
        PortFilter.Clear();
        SearchFilter.Clear();
        packetView?.Refresh();
        UpdateCounts();
    }

    private void UpdateCounts()
    {
        // Returns early before load and while the status text blocks are still null.
        if (!IsLoaded || CountText is null || StatsText is null) return;
        // Enumerates the filtered view to count the visible rows, falling back to all stored rows
        // when no view exists.
        var visible = packetView?.Cast<object>().Count() ?? rows.Count;
        CountText.Text = $"Packets: {count:N0}   Visible: {visible:N0}";
        // Shows the six most frequent protocols among the stored rows, ignoring the filter, so the
        // statistics describe everything kept and not just what is visible.
        var protocols = rows.GroupBy(r => r.Protocol).OrderByDescending(g => g.Count()).Take(6).Select(g => $"{g.Key}:{g.Count()}");
        var bytes = rows.Sum(r => (long)r.Length);
        StatsText.Text = $"Statistics  Stored: {rows.Count:N0}   Bytes: {bytes:N0}   " + string.Join("   ", protocols);
    }

    private void Packets_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (Packets.SelectedItem is not Row r) return;
        // The hex dump and the detail tree are rebuilt from the selected row's own bytes and the
        // DecodedPacket stored with it, so the packet is not decoded again.
        RawText.Text = PacketDecoder.Hex(r.Data);
        DetailsTree.Items.Clear();
        foreach (var group in r.Decoded.Details)
        {
            var root = new TreeViewItem { Header = group.Header, IsExpanded = true };
            foreach (var line in group.Lines) root.Items.Add(new TreeViewItem { Header = line });
            DetailsTree.Items.Add(root);
        }
    }

    private void Start_Click(object s, RoutedEventArgs e)
    {
        if (Adapters.SelectedItem is not NetworkAdapter a)
        {
            MessageBox.Show("Select a network interface first.");
            return;
        }
        try
        {
            // The adapter name is saved before Start is called, so it is remembered even if
            // starting the capture throws.
            settings.PreferredAdapterName = a.Name;
            settings.Save();
            capture.Start(a);
            // The Start button and the adapter list stay disabled until Stop_Click re-enables
            // them.
            StartButton.IsEnabled = false;
            StopButton.IsEnabled = true;
            Adapters.IsEnabled = false;
            StatusText.Text = "Capturing: " + a.Name;
        }
        catch (Exception ex)
        {
            MessageBox.Show("Capture could not be started. Verify that Npcap is installed and try running the application as Administrator if required.\n\n" + ex.Message, "Capture Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void Stop_Click(object s, RoutedEventArgs e)
    {
        capture.Stop();
        // A final rebuild picks up packets that arrived after the last tenth-packet refresh.
        RefreshStreams();
        RefreshHttpFiles();
        UpdateTrafficSummary();
        StartButton.IsEnabled = true;
        StopButton.IsEnabled = false;
        Adapters.IsEnabled = true;
        StatusText.Text = "Capture stopped";
    }
    private void Refresh_Click(object s, RoutedEventArgs e) { if (!capture.IsCapturing) RefreshAdapters(); }
    private void Clear_Click(object s, RoutedEventArgs e)
    {
        // Resetting count makes the next packet number 1 again.
        rows.Clear(); count = 0;
        uiRefreshCounter = 0;
        tcpStreams.Clear();
        Streams.ItemsSource = null;
        StreamText.Clear();
        httpFiles.Clear();
        HttpFiles.ItemsSource = null;
        HttpPreview.Clear();
        RawText.Clear(); DetailsTree.Items.Clear();
        TrafficSummary?.Clear();
        UpdateCounts();
    }

    private void SavePcap_Click(object s, RoutedEventArgs e)
    {
        if (rows.Count == 0)
        {
            MessageBox.Show("There are no captured packets to save.");
            return;
        }

        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Save packet capture",
            Filter = "PCAP capture (*.pcap)|*.pcap|All files (*.*)|*.*",
            DefaultExt = ".pcap",
            FileName = $"LordeNo-{DateTime.Now:yyyyMMdd-HHmmss}.pcap",
            InitialDirectory = ExistingFolder(settings.CaptureFolder)
        };
        if (dialog.ShowDialog() != true) return;

        try
        {
            // Only the stored rows are written, including rows hidden by the filter. Packets
            // already trimmed by the row limit are lost from the file.
            PcapFile.Save(dialog.FileName, rows.Select(r => new CapturedPacket(r.Timestamp, r.Length, r.Data)));
            StatusText.Text = $"Saved {rows.Count:N0} packets to {Path.GetFileName(dialog.FileName)}";
        }
        catch (Exception ex)
        {
            MessageBox.Show("The capture could not be saved.\n\n" + ex.Message, "Save PCAP", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void OpenPcap_Click(object s, RoutedEventArgs e)
    {
        if (capture.IsCapturing)
        {
            MessageBox.Show("Stop the live capture before opening a PCAP file.");
            return;
        }

        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Open packet capture",
            Filter = "PCAP capture (*.pcap)|*.pcap|All files (*.*)|*.*",
            InitialDirectory = ExistingFolder(settings.CaptureFolder)
        };
        if (dialog.ShowDialog() != true) return;

        try
        {
            // The file is read before any existing data is cleared, so a failed load leaves the
            // current capture in place.
            var packets = PcapFile.Load(dialog.FileName);
            rows.Clear();
            count = 0;
            // httpFiles and the stream list are not cleared here. AddPacket rebuilds them on every
            // packet while capture is stopped, which replaces them; an empty file has no packet, so
            // they are rebuilt once below.
            tcpStreams.Clear();
            RawText.Clear();
            DetailsTree.Items.Clear();
            // Capture is stopped, so AddPacket rebuilds the derived views after each packet, and
            // the row limit still applies: a file larger than the limit keeps only its newest
            // packets.
            foreach (var packet in packets) AddPacket(packet);
            // An empty file never calls AddPacket, so the lists that were not cleared above are
            // rebuilt here from the emptied tracker and rows.
            if (packets.Count == 0)
            {
                RefreshStreams();
                RefreshHttpFiles();
                UpdateTrafficSummary();
                UpdateCounts();
            }
            StatusText.Text = $"Opened {packets.Count:N0} packets from {Path.GetFileName(dialog.FileName)}";
        }
        catch (Exception ex)
        {
            MessageBox.Show("The capture could not be opened.\n\n" + ex.Message, "Open PCAP", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void RefreshStreams()
    {
        if (Streams is null) return;
        // The selected conversation's key is saved because replacing ItemsSource drops the
        // selection.
        var selected = (Streams.SelectedItem as TcpConversation)?.Key;
        var search = StreamSearch?.Text?.Trim() ?? "";
        // Conversations are filtered by display text or state, then listed with the most recently
        // active first.
        var conversations = tcpStreams.Streams
            .Where(x => search.Length == 0 || x.Display.Contains(search, StringComparison.OrdinalIgnoreCase) || x.State.Contains(search, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(x => x.LastSeen)
            .ToList();
        Streams.ItemsSource = conversations;
        // If the previously selected conversation is now filtered out, FirstOrDefault returns null
        // and the selection stays empty.
        if (selected is not null) Streams.SelectedItem = conversations.FirstOrDefault(x => x.Key == selected);
    }

    private void Streams_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (Streams.SelectedItem is not TcpConversation stream)
        {
            StreamText.Clear();
            return;
        }
        var a = stream.DirectionAtoB();
        var b = stream.DirectionBtoA();
        // Each direction is shown as its own block, A to B and then B to A, with byte counts,
        // rather than interleaved in time order.
        StreamText.Text = $"Conversation: {stream.Display}\r\nPackets: {stream.Packets:N0}   Payload bytes: {stream.PayloadBytes:N0}   State: {stream.State}\r\nFirst: {stream.FirstSeen:G}   Last: {stream.LastSeen:G}\r\n\r\n===== {stream.EndpointA} -> {stream.EndpointB} ({a.Length:N0} bytes) =====\r\n{TcpConversation.Preview(a)}\r\n\r\n===== {stream.EndpointB} -> {stream.EndpointA} ({b.Length:N0} bytes) =====\r\n{TcpConversation.Preview(b)}";
    }

    private void RefreshHttpFiles()
    {
        if (HttpFiles is null) return;
        var selected = (HttpFiles.SelectedItem as HttpFileObject)?.Id;
        // HTTP objects are extracted again from all tracked streams on every call, including on
        // each key press in the HTTP search box.
        httpFiles = HttpFileExtractor.Extract(tcpStreams.Streams);
        var search = HttpSearch?.Text?.Trim() ?? "";
        var visibleItems = httpFiles.Where(x => search.Length == 0 || x.FileName.Contains(search, StringComparison.OrdinalIgnoreCase) || x.ContentType.Contains(search, StringComparison.OrdinalIgnoreCase) || x.Direction.Contains(search, StringComparison.OrdinalIgnoreCase) || x.Conversation.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
        HttpFiles.ItemsSource = visibleItems;
        if (selected is not null) HttpFiles.SelectedItem = visibleItems.FirstOrDefault(x => x.Id == selected);
    }

    private void HttpFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (HttpFiles.SelectedItem is not HttpFileObject file)
        {
            HttpPreview.Clear();
            return;
        }
        // Only the first 65536 body bytes are passed to the preview; saving writes the full data.
        var body = TcpConversation.Preview(file.Data.Take(65536).ToArray());
        HttpPreview.Text = $"{file.FileName}\r\n{file.Direction}\r\nHTTP status: {file.StatusCode}   Type: {file.ContentType}   Size: {file.Size:N0} bytes   {file.Status}\r\n\r\n{file.Headers}\r\n\r\n===== Body preview =====\r\n{body}";
    }

    private void SaveHttpFile_Click(object s, RoutedEventArgs e)
    {
        if (HttpFiles.SelectedItem is not HttpFileObject file)
        {
            MessageBox.Show("Select an HTTP object first.");
            return;
        }
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Save reconstructed HTTP object",
            FileName = file.FileName,
            Filter = "All files (*.*)|*.*",
            InitialDirectory = ExistingFolder(settings.FileSnifferFolder)
        };
        if (dialog.ShowDialog() != true) return;
        try
        {
            // Writes the complete reconstructed object, unlike the truncated preview.
            File.WriteAllBytes(dialog.FileName, file.Data);
            StatusText.Text = $"Saved {file.Size:N0} bytes to {Path.GetFileName(dialog.FileName)}";
        }
        catch (Exception ex)
        {
            MessageBox.Show("The HTTP object could not be saved.\n\n" + ex.Message, "Save HTTP Object", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void StreamSearch_KeyUp(object s, System.Windows.Input.KeyEventArgs e) => RefreshStreams();

    private void HttpSearch_KeyUp(object s, System.Windows.Input.KeyEventArgs e) => RefreshHttpFiles();

    private void SaveStream_Click(object s, RoutedEventArgs e)
    {
        if (Streams.SelectedItem is not TcpConversation stream)
        {
            MessageBox.Show("Select a TCP conversation first.");
            return;
        }
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Save reconstructed TCP stream",
            Filter = "Binary file (*.bin)|*.bin|All files (*.*)|*.*",
            DefaultExt = ".bin",
            FileName = $"tcp-stream-{DateTime.Now:yyyyMMdd-HHmmss}.bin",
            InitialDirectory = ExistingFolder(settings.CaptureFolder)
        };
        if (dialog.ShowDialog() != true) return;
        try
        {
            var a = stream.DirectionAtoB();
            var b = stream.DirectionBtoA();
            using var output = File.Create(dialog.FileName);
            // The two directions are written one after the other, A to B and then B to A, with no
            // separator, so the file does not keep the order in which they were exchanged.
            output.Write(a);
            output.Write(b);
            StatusText.Text = $"Saved TCP stream ({a.Length + b.Length:N0} payload bytes)";
        }
        catch (Exception ex)
        {
            MessageBox.Show("The TCP stream could not be saved.\n\n" + ex.Message, "Save TCP Stream", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void ExportPacket_Click(object s, RoutedEventArgs e)
    {
        if (Packets.SelectedItem is not Row row)
        {
            MessageBox.Show("Select a packet first.");
            return;
        }
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Export selected packet",
            Filter = "Binary file (*.bin)|*.bin|All files (*.*)|*.*",
            DefaultExt = ".bin",
            FileName = $"packet-{row.Number}.bin",
            InitialDirectory = ExistingFolder(settings.CaptureFolder)
        };
        if (dialog.ShowDialog() != true) return;
        try
        {
            // Exports the raw captured bytes of the row, exactly as they are also written to PCAP.
            File.WriteAllBytes(dialog.FileName, row.Data);
            StatusText.Text = $"Exported packet {row.Number:N0}";
        }
        catch (Exception ex)
        {
            MessageBox.Show("The packet could not be exported.\n\n" + ex.Message, "Export Packet", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    private void UpdateTrafficSummary()
    {
        if (!IsLoaded || TrafficSummary is null) return;
        var bytes = rows.Sum(r => (long)r.Length);
        // Every protocol is listed, padded into columns, with packet and byte totals; the top
        // sources and destinations below are capped at ten each and skip blank addresses.
        var protocols = rows.GroupBy(r => r.Protocol).OrderByDescending(g => g.Count()).Select(g => $"{g.Key,-10} {g.Count(),8:N0} packets   {g.Sum(x => (long)x.Length),12:N0} bytes");
        var sources = rows.Where(r => !string.IsNullOrWhiteSpace(r.Source)).GroupBy(r => r.Source).OrderByDescending(g => g.Count()).Take(10).Select(g => $"{g.Key,-40} {g.Count(),8:N0}");
        var destinations = rows.Where(r => !string.IsNullOrWhiteSpace(r.Destination)).GroupBy(r => r.Destination).OrderByDescending(g => g.Count()).Take(10).Select(g => $"{g.Key,-40} {g.Count(),8:N0}");
        // Packets stored and packets captured this session differ once the row limit has trimmed
        // rows.
        TrafficSummary.Text = $"Stored packets: {rows.Count:N0} (limit {settings.MaxStoredPackets:N0})\r\nCaptured this session: {count:N0}\r\nStored bytes: {bytes:N0}\r\nTCP conversations: {tcpStreams.Streams.Count():N0}\r\nHTTP objects: {httpFiles.Count:N0}\r\n\r\nPROTOCOLS\r\n{string.Join("\r\n", protocols)}\r\n\r\nTOP SOURCES\r\n{string.Join("\r\n", sources)}\r\n\r\nTOP DESTINATIONS\r\n{string.Join("\r\n", destinations)}";
    }

    /// <summary>
    /// Returns null for a blank or missing folder, so the file dialogs fall back to their own
    /// default location.
    /// </summary>
    private static string? ExistingFolder(string path) => string.IsNullOrWhiteSpace(path) || !Directory.Exists(path) ? null : path;

    private void Settings_Click(object s, RoutedEventArgs e)
    {
        var window = new SettingsWindow(settings) { Owner = this };
        var saved = window.ShowDialog() == true;
        if (saved)
        {
            while (rows.Count > settings.MaxStoredPackets) rows.RemoveAt(0);
            UpdateCounts();
            UpdateTrafficSummary();
            StatusText.Text = "Settings saved";
        }
    }

    private void MainWindow_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        try
        {
            if (capture.IsCapturing) capture.Stop();
            settings.Save();
        }
        catch
        {
            // Closing must not be blocked by transient adapter state.
        }
    }

    private void Exit_Click(object s, RoutedEventArgs e) => Close();

    private void About_Click(object s, RoutedEventArgs e)
    {
        // ToString(3) gives major.minor.build; the fallback covers an assembly with no version.
        string version = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0";
        MessageBox.Show(
            "LordeNo Sniffer\nVersion " + version + "\n\nModern x64 packet capture application using Npcap/SharpPcap.\n\nPacket Sniffer • TCP Streams • HTTP File Sniffer • PCAP • Statistics",
            "About LordeNo Sniffer");
    }

    /// <summary>
    /// Keeps the raw bytes for the hex view, export and PCAP save, and the original timestamp for
    /// PCAP save, next to the formatted display columns.
    /// </summary>
    private sealed record Row(long Number, string Time, int Length, string Source, string Destination, string Protocol, string SourcePort, string DestinationPort, string Info, byte[] Data, DecodedPacket Decoded, DateTime Timestamp);
}
