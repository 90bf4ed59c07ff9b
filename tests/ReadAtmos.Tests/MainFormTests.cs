using System.Drawing;
using System.Windows.Forms;
using Read_Atmos;
using Xunit;

namespace ReadAtmos.Tests;

[Collection("Devices")]
public class MainFormTests
{
    static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    static ToolStripItem Status(Form form) => Find<StatusStrip>(form, "statusStrip").Items[0];

    static MainForm Open()
    {
        var form = new MainForm();
        form.Show();
        Application.DoEvents();
        return form;
    }

    [Fact]
    public void StartShowsTheDisconnectedWindow()
    {
        using var form = Open();

        var version = typeof(MainForm).Assembly.GetName().Version;
        Assert.Equal($"Read Atmos V{version.Major}.{version.Minor}.{version.Build}", form.Text);
        Assert.Equal("not connected", Status(form).Text);
        Assert.Equal(Color.Red, Status(form).ForeColor);
        Assert.NotNull(Find<Button>(form, "btnConnect").Image);
        Assert.False(Find<Button>(form, "btnExport").Enabled);
        Assert.False(Find<Panel>(form, "panelDownload").Enabled);
        Assert.False(Find<Button>(form, "btnOpenFile").Enabled);
        Assert.False(Find<TextBox>(form, "tbLog").Visible);
    }

    [Fact]
    public void ConnectReadsTheAtmosInfoAndSetsItsClock()
    {
        Devices.Plug("atmos", 0, "--version", "2.3", "--serial", "E1-0012-UP", "--vref", "1000.0");
        using var form = Open();

        Find<Button>(form, "btnConnect").PerformClick();

        Assert.Equal("Connected to port /dev/ttyACM0", Status(form).Text);
        Assert.Equal(Color.Green, Status(form).ForeColor);
        var info = Find<TextBox>(form, "tbAtmosInfo").Text;
        Assert.Equal($"Version: 2.3\r\nDate: {DateTime.Now:dd.MM.yyyy}\r\nSer. No: E1-0012-UP\r\nMulti: No\r\nVRef: 1000\r\n", info.Replace(Environment.NewLine, "\r\n"));
        var circle = (Bitmap)Find<Button>(form, "btnConnect").Image;
        Assert.True(circle.GetPixel(8, 8).G > circle.GetPixel(8, 8).R);
        Assert.False(Find<Button>(form, "btnConnect").Enabled);
        Assert.True(Find<Button>(form, "btnExport").Enabled);
        Assert.True(Find<Panel>(form, "panelDownload").Enabled);
        // The clock is set in programmer mode, which ends with customer mode.
        var received = Devices.Received(0);
        int programmer = Array.FindIndex(received, c => c.StartsWith("p "));
        Assert.Matches($@"^d {DateTime.Now.Day}-{DateTime.Now.Month}-{DateTime.Now.Year}-\d-\d+-\d+$", received[programmer + 1]);
        Assert.Equal("^", received.Last());
    }

    [Fact]
    public void WithoutAnAtmosConnectFailsAndTheLogListsThePorts()
    {
        Devices.Unplug(0);
        Devices.Plug("pipette", 1);
        try
        {
            using var form = Open();
            int height = form.Height;
            var log = Find<TextBox>(form, "tbLog");
            var logBox = Find<CheckBox>(form, "cbLog");

            logBox.Checked = true;
            Assert.True(log.Visible);
            Assert.Equal(height + log.Height, form.Height);
            for (int press = 0; press < 2; press++)
            {
                Find<Button>(form, "btnConnect").PerformClick();
                Assert.Equal("No Atmos port found.", Status(form).Text);
                Assert.Equal(Color.Red, Status(form).ForeColor);
                Assert.True(Find<Button>(form, "btnConnect").Enabled);
            }
            Assert.Contains("Available serial ports (from system call):", log.Text);
            Assert.Contains("Device: /dev/ttyACM1, Name: USB Serial Device (ttyACM1), ID: (24BC, 2202)", log.Text);
            Assert.False(Find<Button>(form, "btnExport").Enabled);

            logBox.Checked = false;
            Assert.False(log.Visible);
            Assert.Equal(height, form.Height);
        }
        finally
        {
            Devices.Unplug(1);
        }
    }
}
