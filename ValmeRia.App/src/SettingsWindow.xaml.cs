/*
 * A dialog that edits an AppSettings object in place. The constructor fills the text boxes from
 * it, and Save_Click validates the input, writes the fields back, persists them and closes the
 * dialog with a true result.
 */
using System.Windows;

namespace ValmeRia.App;

public partial class SettingsWindow : Window
{
    private readonly AppSettings settings;

    public SettingsWindow(AppSettings value)
    {
        InitializeComponent();
        settings = value;
        CaptureFolder.Text = value.CaptureFolder;
        FileFolder.Text = value.FileSnifferFolder;
        PacketLimit.Text = value.MaxStoredPackets.ToString();
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // A non-numeric or out-of-range limit keeps the dialog open and leaves every setting
        // unchanged.
        if (!int.TryParse(PacketLimit.Text, out int limit) || limit is < 1000 or > 250_000)
        {
            MessageBox.Show("Enter a packet limit from 1,000 through 250,000.", "Settings", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        settings.CaptureFolder = CaptureFolder.Text.Trim();
        settings.FileSnifferFolder = FileFolder.Text.Trim();
        settings.MaxStoredPackets = limit;
        settings.Save();
        DialogResult = true;
    }
}
