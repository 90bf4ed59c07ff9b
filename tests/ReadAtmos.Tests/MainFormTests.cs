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

    [Fact]
    public void StartShowsTheDisconnectedWindow()
    {
        using var form = new MainForm();
        form.Show();
        Application.DoEvents();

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
}
