/*
 * Drives the main window through its buttons and check boxes while devices are plugged and
 * unplugged by the Devices helper, then checks the status strip text and colour, which controls
 * are enabled, the colour of the connect button's circle, the commands the Atmos received and the
 * exported workbook. Dialogs that Export or Open show modally are answered by AnswerDialogs, whose
 * WinForms timer ticks on the UI thread inside the dialog's own message loop. Each using block
 * disposes that timer once the click has returned. The tests share one xUnit collection, so they
 * run one at a time over the same plugged devices and environment variables.
 */
using System.Drawing;
using System.Windows.Forms;
using Read_Atmos;
using Xunit;

namespace ReadAtmos.Tests;

[Collection("Devices")]
public class MainFormTests
{
    /// <summary>
    /// Searches nested controls too, and Single throws unless exactly one control has the name.
    /// </summary>
    static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    /// <summary>
    /// The first status strip item holds the status text and colour.
    /// </summary>
    static ToolStripItem Status(Form form) => Find<StatusStrip>(form, "statusStrip").Items[0];

    /// <summary>
    /// Dialog controls are found by type rather than by name, so this walks the whole tree,
    /// yielding each control before its children.
    /// </summary>
    static IEnumerable<Control> Descendants(Control parent) =>
        parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

    /// <summary>
    /// Answers the dialogs that the form opens, from a timer that ticks inside their modal loop:
    /// the file dialog gets the file name and Save, or Cancel when it is null; a message box is
    /// closed and its title kept in messageTitles.
    /// </summary>
    static System.Windows.Forms.Timer AnswerDialogs(string? fileName, List<string> messageTitles)
    {
        // A modal dialog pumps messages, so the ticks keep firing while PerformClick is still
        // blocked inside the dialog.
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (_, _) =>
        {
            // The list is copied first because closing a dialog changes Application.OpenForms
            // while it is being enumerated.
            foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f is not MainForm && f.Visible).ToList())
            {
                // Any visible form other than the file dialog is treated as a message box.
                if (dialog.Text != "Export to Excel File")
                {
                    messageTitles.Add(dialog.Text);
                    dialog.Close();
                    continue;
                }
                if (fileName != null)
                {
                    // The first editable combo box in the file dialog takes the file name.
                    Descendants(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
                }
                Descendants(dialog).OfType<Button>().First(b => b.Text == (fileName == null ? "Cancel" : "Save")).PerformClick();
            }
        };
        timer.Start();
        return timer;
    }

    /// <summary>
    /// Show plus DoEvents lets the form load and lay out before its controls are checked.
    /// </summary>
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
        // Line breaks are normalised to CRLF before comparing, and the vref of 1000.0 is shown as
        // 1000.
        Assert.Equal($"Version: 2.3\r\nDate: {DateTime.Now:dd.MM.yyyy}\r\nSer. No: E1-0012-UP\r\nMulti: No\r\nVRef: 1000\r\n", info.Replace(Environment.NewLine, "\r\n"));
        var circle = (Bitmap)Find<Button>(form, "btnConnect").Image;
        // The pixel at (8, 8) is taken from the circle's middle, where green must outweigh red
        // once connected.
        Assert.True(circle.GetPixel(8, 8).G > circle.GetPixel(8, 8).R);
        Assert.False(Find<Button>(form, "btnConnect").Enabled);
        Assert.True(Find<Button>(form, "btnExport").Enabled);
        Assert.True(Find<Panel>(form, "panelDownload").Enabled);
        // The clock is set in programmer mode, which ends with customer mode.
        var received = Devices.Received(0);
        // The clock command follows "p " and uses day, month and year without leading zeros, for
        // example "d 5-3-2025-…".
        int programmer = Array.FindIndex(received, c => c.StartsWith("p "));
        Assert.Matches($@"^d {DateTime.Now.Day}-{DateTime.Now.Month}-{DateTime.Now.Year}-\d-\d+-\d+$", received[programmer + 1]);
        Assert.Equal("^", received.Last());
    }

    [Fact]
    public void AnAtmosUnpluggedWhileConnectingShowsTheErrorAndConnectCanBePressedAgain()
    {
        Devices.Plug("atmos", 0);
        using var form = Open();
        // Unplugged after the port has opened, while its info is read and its clock set.
        var unplug = new Thread(() => { Thread.Sleep(3800); Devices.Unplug(0); });
        unplug.Start();

        Find<Button>(form, "btnConnect").PerformClick();
        // Join makes sure the unplug has happened before the failed status is read.
        unplug.Join();

        Assert.Equal("Input/output error", Status(form).Text);
        Assert.Equal(Color.Red, Status(form).ForeColor);
        var circle = (Bitmap)Find<Button>(form, "btnConnect").Image;
        Assert.True(circle.GetPixel(8, 8).R > circle.GetPixel(8, 8).G);
        // Plugging the Atmos back in and pressing Connect again must succeed, so the failure did
        // not leave the button disabled.
        Devices.Plug("atmos", 0);
        Find<Button>(form, "btnConnect").PerformClick();
        Assert.Equal("Connected to port /dev/ttyACM0", Status(form).Text);
    }

    [Fact]
    public void WithoutAnAtmosConnectFailsAndTheLogListsThePorts()
    {
        // Only the pipette on slot 1 remains, so no port carries the Atmos IDs.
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
            // Showing the log grows the form by exactly the log box's height.
            Assert.Equal(height + log.Height, form.Height);
            // Pressing twice checks that a failed connect can be repeated with the same result.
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
            // The pipette is unplugged even when an assertion fails, so later tests in the
            // collection do not see it.
            Devices.Unplug(1);
        }
    }

    [Fact]
    public void ExportWritesTheLogToAWorkbookAndClearsTheMemoryWhenAsked()
    {
        Devices.Plug("atmos", 0, "--serial", "E1-0012-UP", "--log", Devices.Sample("atmos-1chan.log"));
        using var form = Open();
        Find<Button>(form, "btnConnect").PerformClick();
        Find<CheckBox>(form, "cbClearMemory").Checked = true;
        var file = Path.Combine(Path.GetTempPath(), $"export-{Guid.NewGuid():N}.xlsx");
        var again = Path.ChangeExtension(file, ".again.xlsx");
        var messages = new List<string>();

        // The first export is cancelled, and the memory must not be cleared, so no "k" is sent.
        using (AnswerDialogs(null, messages))
        {
            Find<Button>(form, "btnExport").PerformClick();
        }
        Assert.DoesNotContain("k", Devices.Received(0));
        using (AnswerDialogs(file, messages))
        {
            Find<Button>(form, "btnExport").PerformClick();
        }

        Assert.Matches(@"^End of Atmos data reached\. Read \d+ bytes$", Status(form).Text);
        Assert.Equal(Color.Green, Status(form).ForeColor);
        Assert.Equal(file, Find<TextBox>(form, "tbExportedFile").Text);
        Assert.True(Find<Button>(form, "btnOpenFile").Enabled);
        using (var package = new OfficeOpenXml.ExcelPackage(file))
        {
            // The sample log gives two worksheets, named here by value and "ID".
            Assert.Equal(["100.0  ID  P-1001", "50.0  ID  P-1001"], package.Workbook.Worksheets.Select(ws => ws.Name));
        }
        // After a successful export, "k" and then "w" are the last commands sent.
        Assert.Equal(["k", "w"], Devices.Received(0).SkipWhile(c => c != "k"));

        // The memory is empty now: nothing is written and nothing erased.
        using (AnswerDialogs(again, messages))
        {
            Find<Button>(form, "btnExport").PerformClick();
        }
        // Across all three exports, exactly one message box appeared, and its title was "Export".
        Assert.Equal(["Export"], messages);
        Assert.False(File.Exists(again));
        // The third export sent one more "k" but no "w".
        Assert.Equal(["k", "w", "k"], Devices.Received(0).SkipWhile(c => c != "k"));
        File.Delete(file);
    }

    [Fact]
    public void OpenHandsTheWorkbookToTheDesktopsProgramForXlsx()
    {
        // A desktop whose program for .xlsx notes each file that it is given.
        var desktop = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"desktop-{Guid.NewGuid():N}")).FullName;
        var opened = Path.Combine(desktop, "opened");
        // The script appends its first argument as a line to the "opened" file.
        File.WriteAllText(Path.Combine(desktop, "note"), $"#!/bin/sh\necho \"$1\" >> {opened}\n");
        Devices.Plug("atmos", 0, "--log", Devices.Sample("atmos-8chan.log"), "--channels", "8");
        // The script must be executable before the desktop entry can run it.
        var chmod = System.Diagnostics.Process.Start("chmod", $"+x {desktop}/note")!;
        chmod.WaitForExit();
        Directory.CreateDirectory(Path.Combine(desktop, "applications"));
        File.WriteAllText(Path.Combine(desktop, "applications", "note.desktop"),
            $"[Desktop Entry]\nType=Application\nName=Note\nExec={desktop}/note %f\nMimeType={XlsxType};\n");
        File.WriteAllText(Path.Combine(desktop, "mimeapps.list"), $"[Default Applications]\n{XlsxType}=note.desktop\n");
        // The XDG_DATA_HOME and XDG_CONFIG_HOME variables point the freedesktop lookup at this
        // folder's applications directory and its mimeapps.list, which make note.desktop the
        // handler for xlsx.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", desktop);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", desktop);
        using var form = Open();
        Find<Button>(form, "btnConnect").PerformClick();
        Find<RadioButton>(form, "rbExportExtended").Checked = true;
        var file = Path.Combine(desktop, "export.xlsx");
        using (AnswerDialogs(file, []))
        {
            Find<Button>(form, "btnExport").PerformClick();
        }

        var messages = new List<string>();
        // Any message box raised by Open would be recorded here, so an empty list means no error
        // was shown.
        using (AnswerDialogs(null, messages))
        {
            Find<Button>(form, "btnOpenFile").PerformClick();
        }

        // The handler runs as a separate process, so this polls for up to 100 × 100 ms, which is
        // 10 seconds.
        for (int wait = 0; wait < 100 && !File.Exists(opened); wait++)
        {
            Thread.Sleep(100);
        }
        Assert.Empty(messages);
        Assert.Equal([file], File.ReadAllLines(opened));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        Directory.Delete(desktop, true);
    }

    /// <summary>
    /// This is the MIME type of xlsx workbooks, used both by the desktop entry and by the
    /// default-application list.
    /// </summary>
    const string XlsxType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
}
