/*
 * Connects to an Atmos device over a serial port, reads its recorded data and writes it to an
 * Excel workbook from a single window. Connecting logs the available ports and gets a port from
 * AtmosComm. It wraps the port in an AtmosProtocol, reads the device info, sets the device clock
 * and enables the download panel. Exporting copies the user's choices into the shared
 * exportConfig, asks for a file name, reads the data through CalibData and hands it to AtmosExcel.
 * The status strip reports outcomes in red, blue or green. The log pane is visible only while Log
 * is checked, and toggling it changes the form height by the pane's own height.
 */
using AtmosDataIO;
using DeviceComm;
using LanguageExt;
using LanguageExt.Common;
using OfficeOpenXml;
using Read_Atmos.Properties;
using System.Diagnostics;
using static LanguageExt.Prelude;
using System;
namespace Read_Atmos {
    public partial class MainForm : Form {
        /// <summary>
        /// Set true only in AfterConnect; while true, btnConnect_Click does nothing.
        /// </summary>
        bool isAtmosConnected;

        /// <summary>
        /// The first status strip item, written by DisplayError, DisplayInfo and DisplaySuccess.
        /// </summary>
        ToolStripItem statusItem;
        ConnectionPort? connectionPort;
        AtmosProtocol? atmosProtocol;
        /// <summary>
        /// Device info from the last successful ReadInfo; its MultiChannel flag is copied into
        /// exportConfig.Multi.
        /// </summary>
        AtmosProtocol.AtmosInfo info;
        /// <summary>
        /// Shared by connect and export: Multi is set on connect, and Verbosity and ClearMemory are
        /// set on each export click before the config is passed to ReadData and WriteToExcel.
        /// </summary>
        UserConfig exportConfig = new UserConfig();

        /// <summary>
        /// Stays empty until a workbook has been saved; btnOpenFile_Click refuses to open anything
        /// while it is empty.
        /// </summary>
        string exportFilePath;
        /// <summary>
        /// Mirrors cbLog and is read only by LogVerbose.
        /// </summary>
        bool verboseLog;
        /// <summary>
        /// InitializeComponent must run first, because every later line touches designer-created
        /// controls.
        /// </summary>
        public MainForm() {
            InitializeComponent();
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            this.Text = $"Read Atmos V{version?.Major}.{version?.Minor}.{version?.Build}";
            rbExportStandard.Checked = true;
            statusItem = statusStrip.Items[0];
            statusItem.ForeColor = Color.Red;
            statusItem.Text = "not connected";
            connectionPort = null;
            atmosProtocol = null;
            btnConnect.Image = ByteArrayToImage(Resources.red_circle_16x16);
            btnConnect.ImageAlign = ContentAlignment.MiddleLeft;
            btnConnect.TextImageRelation = TextImageRelation.TextBeforeImage;
            // The license has to be set before WriteToExcel creates an ExcelPackage.
            ExcelPackage.License.SetNonCommercialPersonal("TelnoVo");
            // Export stays disabled until AfterConnect enables it.
            btnExport.Enabled = false;
            panelDownload.Enabled = false;
            btnOpenFile.Enabled = false;
            exportFilePath = string.Empty;
            verboseLog = false;
            cbLog.Checked = verboseLog;
            tbLog.Visible = false;
        }

        /// <summary>
        /// A second click after a successful connect has no effect, since the whole body is guarded
        /// by isAtmosConnected.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e) {
            if (!isAtmosConnected) {
                try {
                    // Set the cursor to a wait cursor
                    Cursor.Current = Cursors.WaitCursor;
                    tbLog.Clear();
                    // Ports are logged for diagnosis; Log writes even while the pane is hidden.
                    var ports = PortLister.GetAllPorts();
                    Log("Available serial ports (from system call):");
                    if (ports.Count == 0) {
                        Log("None");
                    }
                    foreach (PortInfo p in ports) {
                        Log(p.ToVerboseString());
                    }
                    // On success the port is wrapped and setup finishes in AfterConnect; on
                    // failure the state is reset and the message is shown. Exceptions thrown
                    // inside either branch land in the catch below.
                    AtmosComm.Connect().Match(
                        port => {
                            atmosProtocol = new AtmosProtocol(port);
                            // Wait for Atmos to be ready?
                            Thread.Sleep(50);
                            AfterConnect();
                        },
                        (Error ex) => {
                            atmosProtocol = null; // Clear the protocol instance on connection failure
                            isAtmosConnected = false; // Reset the connection state
                            DisplayError(ex.Message ?? "");
                    });
                }
                catch (Exception ex) {
                    // A connect that fails part-way is shown, and leaves the button ready for
                    // another try.
                    atmosProtocol = null;
                    isAtmosConnected = false;
                    btnConnect.Image = ByteArrayToImage(Resources.red_circle_16x16);
                    DisplayError(ex.Message);
                }
                finally {
                    // Reset the cursor to the default cursor
                    Cursor.Current = Cursors.Default;
                }
            }
        }
        /// <summary>
        /// The wait handler is subscribed before any device read, so DisplayInfo can report waits
        /// during info reading and later data reads.
        /// </summary>
        void AfterConnect() {
            isAtmosConnected = true;
            atmosProtocol!.evtWaiting += atmosProtocol_evtWaiting;
            btnConnect.Image = ByteArrayToImage(Resources.green_circle_16x16);
            DisplayAtmosInfo(atmosProtocol);
            UpdateClock();
            DisplaySuccess("Connected to port " + atmosProtocol.PortName);
            ChangeUiStateToConnnected();
        }
        /// <summary>
        /// The connect button is disabled, so this session keeps the same port until the form
        /// closes.
        /// </summary>
        void ChangeUiStateToConnnected() {
            btnConnect.Enabled = false;
            btnExport.Enabled = true;
            panelDownload.Enabled = true;
            btnExport.Focus();
        }
        private void atmosProtocol_evtWaiting(object sender, EventArgs e) {
            DisplayInfo("waiting for Atmos data...");
        }
        /// <summary>
        /// Appends a message to the log pane and scrolls to its end.
        /// </summary>

        void Log(string s) {
            tbLog.Text += s + "\r\n";
            // Moving the caret to the end lets ScrollToCaret bring the newest line into view.
            tbLog.SelectionStart = tbLog.Text.Length;
            tbLog.ScrollToCaret();
        }

        /// <summary>
        /// Appends only while the Log box is checked, unlike Log, which always appends.
        /// </summary>
        private void LogVerbose(string s) {
            if (verboseLog) {
                Log(s);
            }
        }

        void DisplayAtmosInfo(AtmosProtocol protocol) {
            // The match turns the result into a flag; the success branch also stores the info, and
            // the failure branch shows the read error.
            var infoRead = atmosProtocol!.ReadInfo().Match<bool>(
                atmosInfo => {
                    info = atmosInfo; // Store the info in the instance variable
                    return true;
                }, 
            (Error ex) => {
                DisplayError($"Failed to read Atmos info: {ex.Message}");
                return false;
            });
            if (infoRead) {
                var infoText = AtmosProtocol.MakeInfoString(this.info); // Create a formatted string for display
                tbAtmosInfo.Text = infoText; // Display the formatted info in the TextBox
                // Copying this flag lets the export follow the device's channel mode.
                exportConfig.Multi = this.info.MultiChannel;
                tbAtmosInfo.ScrollToCaret();
            }
            else {
                DisplayError("Could not retrieve Atmos information.");
            }
        }
        /// <summary>
        /// These three methods differ only in colour, and each sets both the strip and the item.
        /// </summary>
        void DisplayError(string msg) {
            statusStrip.ForeColor = Color.Red;
            statusItem.ForeColor = Color.Red;
            statusItem.Text = msg;
        }
        void DisplayInfo(string msg) {
            statusStrip.ForeColor = Color.Blue;
            statusItem.ForeColor = Color.Blue;
            statusItem.Text = msg;
        }
        void DisplaySuccess(string msg) {
            statusStrip.ForeColor = Color.Green;
            statusItem.ForeColor = Color.Green;
            statusItem.Text = msg;
        }

        /// <summary>
        /// Returns None when the dialog is cancelled; OverwritePrompt makes the user confirm
        /// replacing an existing file.
        /// </summary>
        Option<string> GetExecelFileName() {
            using var dlg = new SaveFileDialog();
            dlg.Filter = "Excel Files|*.xlsx|All files (*.*)|*.*";
            dlg.Title = "Export to Excel File";
            dlg.RestoreDirectory = true;
            dlg.ValidateNames = true;
            dlg.OverwritePrompt = true;
            if (dlg.ShowDialog() == DialogResult.OK) {
                return Some(dlg.FileName);
            }
            else {
                return None;
            }
        }


        void ExcelExport() {
            var excelFileNameOption = GetExecelFileName();
            // None becomes an empty string, so a cancelled dialog returns quietly without touching
            // the device.
            var excelFileName = excelFileNameOption.Match(path => path, None: () => string.Empty);
            if (string.IsNullOrEmpty(excelFileName))
                return;
            try {
                // GetDirectoryName yields null or empty for a root path, and that case is reported
                // as an invalid path.
                var path = Path.GetDirectoryName(excelFileName);
                if (!string.IsNullOrEmpty(path)) {
                    if (!Directory.Exists(path)) {
                        Directory.CreateDirectory(path);
                    }
                    // The device is read only after a destination folder exists. Any exception
                    // from reading or writing reaches the catch at the end.
                    var atmosData = ReadData(exportConfig);
                    // Success goes to the status strip, while a failure result is shown in a
                    // message box.
                    WriteToExcel(excelFileName, exportConfig, atmosData).Match(msg => DisplaySuccess(msg),
                        err => MessageBox.Show(err.Message, "Export", MessageBoxButtons.OK, MessageBoxIcon.Information));
                }
                else {
                    DisplayError($"Invalid file path. {excelFileName}");
                }
            }
            catch (Exception ex) {
                DisplayError($"Error exporting to Excel: {ex.Message}");
            }
        }

        /// <summary>
        /// Opens or creates the workbook and deletes every existing sheet, so no stale content
        /// survives. It then writes the calibration data and saves. Memory is erased only after
        /// Save succeeds, so a failed write leaves the device data in place. With no tables the
        /// package is disposed unsaved and a failure result is returned.
        /// </summary>
        Fin<string> WriteToExcel (string filePath, UserConfig exportConfig, ReadAtmosData data) {
            using (var package = new ExcelPackage(filePath)) {
                // Set workbook properties (optional)
                package.Workbook.Properties.Title = "Atmos Data Export";
                package.Workbook.Properties.Company = "TelnoVo";
                package.Workbook.Properties.Created = DateTime.Now;
                // Clear all worksheets to start fresh
                package.Workbook.Worksheets.DeleteAll(_ => true);
                Log("writing data to Ecel file...");
                if (data.Tables.Count > 0) {
                    try {
                        // Log is passed as the progress callback, so writer messages land in the
                        // log pane.
                        AtmosExcel.WriteToExcel(data, exportConfig, DataKind.cal, package, Log);
                        // Save the package to the specified file
                        package.Save();
                        if (exportConfig.ClearMemory) {
                            atmosProtocol!.EraseMemory();
                            // Waits one second after the erase before the method returns.
                            Thread.Sleep(1000); // give Atmos time to clear memory
                        }
                        exportFilePath = filePath;
                        if (exportFilePath != string.Empty) {
                            tbExportedFile.Text = exportFilePath;
                            btnOpenFile.Enabled = true;
                        }
                        // The byte count comes from the data read, for example "Read 4096 bytes".
                        return Fin.Succ($"End of Atmos data reached. Read {data.TotalBytesRead} bytes");
                    }
                    catch (Exception ex) {
                        return Fin.Fail<string>($"Error writing to Excel file: {ex.Message}");
                    }
                }
                else {
                    return Fin.Fail<string>("No data to export.");
                }
            }
        }

        ReadAtmosData ReadData(UserConfig cfg) {
            // atmosProtocol is known to be non-null here, because btnExport_Click returns early
            // when it is null.
            return CalibData.ReadReadAtmosData(atmosProtocol!, cfg, Log);
        }
        void UpdateClock() {
            // Called once per connect, from AfterConnect.
            atmosProtocol!.UpdateClock();
        }

        private void MainForm_Load(object sender, EventArgs e) {
            // The designer layout includes the log pane, which starts hidden, so the form shrinks
            // by its height (117 pixels at design size). cbLog_CheckedChanged adds or removes the
            // same amount.
            this.Height -= tbLog.Height;
        }

        private void btnExport_Click(object sender, EventArgs e) {
            // Options are read at click time, so changes made after connecting apply to each
            // export.
            exportConfig.Verbosity = rbExportStandard.Checked ? DataVerbosity.standard : DataVerbosity.extended;
            exportConfig.ClearMemory = cbClearMemory.Checked;
            if (atmosProtocol == null) {
                DisplayError("Atmos protocol is not initialized. Probably an error occured when connecting to the serial port");
                return;
            }
            ExcelExport();
        }

        private Image? ByteArrayToImage(byte[] byteArray) {
            // GDI+ reads from the stream for as long as the image lives, so it is left open.
            var ms = new MemoryStream(byteArray);
            return Image.FromStream(ms);
        }

        /// <summary>
        /// Opens the last saved workbook, whose path WriteToExcel records after a successful save.
        /// </summary>
        private void btnOpenFile_Click(object sender, EventArgs e) {
            if (exportFilePath == String.Empty) {
                MessageBox.Show("No file to open. Please export data first.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // UseShellExecute must be true to open a document with its associated program; without
            // it, Process.Start tries to run the file itself. Mono's shell execute fails before it
            // reaches xdg-open, so on Linux the file is handed to xdg-open directly.
            try {
                // Open the excel file with the default program
                Process.Start(Environment.OSVersion.Platform == PlatformID.Unix
                    ? new ProcessStartInfo("xdg-open", $"\"{exportFilePath}\"")
                    : new ProcessStartInfo {
                    FileName = exportFilePath,
                    UseShellExecute = true
                });
            }
            catch (Exception ex) {
                MessageBox.Show($"Failed to open file: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Showing the pane clears earlier text, including the port list written during connect.
        /// </summary>
        private void cbLog_CheckedChanged(object sender, EventArgs e) {
            verboseLog = cbLog.Checked;
            tbLog.Visible = cbLog.Checked;
            if (verboseLog) {
                tbLog.Text = string.Empty;
                // This mirrors the height removed in MainForm_Load, so repeated toggling returns
                // the form to the same size.
                this.Height += tbLog.Height;
            }
            else {
                this.Height -= tbLog.Height;
            }
        }
    }
}
