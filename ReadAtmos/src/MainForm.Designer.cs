using System.Windows.Forms;

namespace Read_Atmos {
    partial class MainForm : Form {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null!;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            btnConnect = new Button();
            gbExportType = new GroupBox();
            rbExportExtended = new RadioButton();
            rbExportStandard = new RadioButton();
            cbClearMemory = new CheckBox();
            statusStrip = new StatusStrip();
            lblStatus1 = new ToolStripStatusLabel();
            tbAtmosInfo = new TextBox();
            btnExport = new Button();
            lblAtmosInfo = new Label();
            panelConnect = new Panel();
            panelDownload = new Panel();
            panelExported = new Panel();
            btnOpenFile = new Button();
            tbExportedFile = new TextBox();
            lblExported = new Label();
            cbLog = new CheckBox();
            tbLog = new TextBox();
            gbExportType.SuspendLayout();
            statusStrip.SuspendLayout();
            panelConnect.SuspendLayout();
            panelDownload.SuspendLayout();
            panelExported.SuspendLayout();
            SuspendLayout();
            // 
            // btnConnect
            // 
            btnConnect.Location = new System.Drawing.Point(30, 26);
            btnConnect.Margin = new Padding(3, 2, 3, 2);
            btnConnect.Name = "btnConnect";
            btnConnect.Size = new System.Drawing.Size(180, 50);
            btnConnect.TabIndex = 0;
            btnConnect.Text = "Connect Atmos";
            btnConnect.UseVisualStyleBackColor = true;
            btnConnect.Click += btnConnect_Click;
            // 
            // gbExportType
            // 
            gbExportType.Controls.Add(rbExportExtended);
            gbExportType.Controls.Add(rbExportStandard);
            gbExportType.Location = new System.Drawing.Point(38, 100);
            gbExportType.Name = "gbExportType";
            gbExportType.Size = new System.Drawing.Size(161, 99);
            gbExportType.TabIndex = 1;
            gbExportType.TabStop = false;
            gbExportType.Text = "Export Type";
            // 
            // rbExportExtended
            // 
            rbExportExtended.AutoSize = true;
            rbExportExtended.Location = new System.Drawing.Point(30, 61);
            rbExportExtended.Name = "rbExportExtended";
            rbExportExtended.Size = new System.Drawing.Size(80, 21);
            rbExportExtended.TabIndex = 1;
            rbExportExtended.TabStop = true;
            rbExportExtended.Text = "Extended";
            rbExportExtended.UseVisualStyleBackColor = true;
            // 
            // rbExportStandard
            // 
            rbExportStandard.AutoSize = true;
            rbExportStandard.Location = new System.Drawing.Point(30, 29);
            rbExportStandard.Name = "rbExportStandard";
            rbExportStandard.Size = new System.Drawing.Size(79, 21);
            rbExportStandard.TabIndex = 0;
            rbExportStandard.TabStop = true;
            rbExportStandard.Text = "Standard";
            rbExportStandard.UseVisualStyleBackColor = true;
            // 
            // cbClearMemory
            // 
            cbClearMemory.AutoSize = true;
            cbClearMemory.Location = new System.Drawing.Point(68, 211);
            cbClearMemory.Name = "cbClearMemory";
            cbClearMemory.Size = new System.Drawing.Size(110, 21);
            cbClearMemory.TabIndex = 2;
            cbClearMemory.Text = "Clear Memory";
            cbClearMemory.UseVisualStyleBackColor = true;
            // 
            // statusStrip
            // 
            statusStrip.Items.AddRange(new ToolStripItem[] { lblStatus1 });
            statusStrip.Location = new System.Drawing.Point(20, 562);
            statusStrip.Name = "statusStrip";
            statusStrip.Size = new System.Drawing.Size(527, 22);
            statusStrip.SizingGrip = false;
            statusStrip.TabIndex = 5;
            statusStrip.Text = "statusStrip1";
            // 
            // lblStatus1
            // 
            lblStatus1.Name = "lblStatus1";
            lblStatus1.Size = new System.Drawing.Size(63, 17);
            lblStatus1.Text = "Error text";
            // 
            // tbAtmosInfo
            // 
            tbAtmosInfo.BackColor = System.Drawing.SystemColors.Window;
            tbAtmosInfo.BorderStyle = BorderStyle.FixedSingle;
            tbAtmosInfo.Enabled = false;
            tbAtmosInfo.Location = new System.Drawing.Point(30, 120);
            tbAtmosInfo.Multiline = true;
            tbAtmosInfo.Name = "tbAtmosInfo";
            tbAtmosInfo.ReadOnly = true;
            tbAtmosInfo.Size = new System.Drawing.Size(180, 112);
            tbAtmosInfo.TabIndex = 6;
            tbAtmosInfo.TabStop = false;
            // 
            // btnExport
            // 
            btnExport.Location = new System.Drawing.Point(38, 26);
            btnExport.Margin = new Padding(3, 2, 3, 2);
            btnExport.Name = "btnExport";
            btnExport.Size = new System.Drawing.Size(161, 50);
            btnExport.TabIndex = 1;
            btnExport.Text = "Download and Export";
            btnExport.UseVisualStyleBackColor = true;
            btnExport.Click += btnExport_Click;
            // 
            // lblAtmosInfo
            // 
            lblAtmosInfo.AutoSize = true;
            lblAtmosInfo.Location = new System.Drawing.Point(30, 100);
            lblAtmosInfo.Name = "lblAtmosInfo";
            lblAtmosInfo.Size = new System.Drawing.Size(71, 17);
            lblAtmosInfo.TabIndex = 8;
            lblAtmosInfo.Text = "Atmos Info";
            // 
            // panelConnect
            // 
            panelConnect.BorderStyle = BorderStyle.FixedSingle;
            panelConnect.Controls.Add(btnConnect);
            panelConnect.Controls.Add(lblAtmosInfo);
            panelConnect.Controls.Add(tbAtmosInfo);
            panelConnect.Location = new System.Drawing.Point(20, 25);
            panelConnect.Name = "panelConnect";
            panelConnect.Size = new System.Drawing.Size(239, 252);
            panelConnect.TabIndex = 9;
            // 
            // panelDownload
            // 
            panelDownload.BorderStyle = BorderStyle.FixedSingle;
            panelDownload.Controls.Add(btnExport);
            panelDownload.Controls.Add(gbExportType);
            panelDownload.Controls.Add(cbClearMemory);
            panelDownload.Location = new System.Drawing.Point(306, 25);
            panelDownload.Name = "panelDownload";
            panelDownload.Size = new System.Drawing.Size(238, 252);
            panelDownload.TabIndex = 10;
            // 
            // panelExported
            // 
            panelExported.BorderStyle = BorderStyle.FixedSingle;
            panelExported.Controls.Add(btnOpenFile);
            panelExported.Controls.Add(tbExportedFile);
            panelExported.Controls.Add(lblExported);
            panelExported.Dock = DockStyle.Bottom;
            panelExported.Location = new System.Drawing.Point(20, 468);
            panelExported.Name = "panelExported";
            panelExported.Size = new System.Drawing.Size(527, 94);
            panelExported.TabIndex = 11;
            // 
            // btnOpenFile
            // 
            btnOpenFile.Location = new System.Drawing.Point(430, 41);
            btnOpenFile.Name = "btnOpenFile";
            btnOpenFile.Size = new System.Drawing.Size(75, 36);
            btnOpenFile.TabIndex = 2;
            btnOpenFile.Text = "Open";
            btnOpenFile.UseVisualStyleBackColor = true;
            btnOpenFile.Click += btnOpenFile_Click;
            // 
            // tbExportedFile
            // 
            tbExportedFile.Location = new System.Drawing.Point(30, 45);
            tbExportedFile.Name = "tbExportedFile";
            tbExportedFile.ReadOnly = true;
            tbExportedFile.Size = new System.Drawing.Size(380, 25);
            tbExportedFile.TabIndex = 1;
            // 
            // lblExported
            // 
            lblExported.AutoSize = true;
            lblExported.Location = new System.Drawing.Point(30, 25);
            lblExported.Name = "lblExported";
            lblExported.Size = new System.Drawing.Size(87, 17);
            lblExported.TabIndex = 0;
            lblExported.Text = "Exported File:";
            // 
            // cbLog
            // 
            cbLog.AutoSize = true;
            cbLog.Location = new System.Drawing.Point(20, 298);
            cbLog.Name = "cbLog";
            cbLog.Size = new System.Drawing.Size(49, 21);
            cbLog.TabIndex = 12;
            cbLog.Text = "Log";
            cbLog.UseVisualStyleBackColor = true;
            cbLog.CheckedChanged += cbLog_CheckedChanged;
            // 
            // tbLog
            // 
            tbLog.BackColor = System.Drawing.SystemColors.Window;
            tbLog.Location = new System.Drawing.Point(18, 326);
            tbLog.MaxLength = 128000;
            tbLog.Multiline = true;
            tbLog.Name = "tbLog";
            tbLog.ReadOnly = true;
            tbLog.ScrollBars = ScrollBars.Vertical;
            tbLog.Size = new System.Drawing.Size(529, 117);
            tbLog.TabIndex = 13;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(567, 584);
            Controls.Add(tbLog);
            Controls.Add(cbLog);
            Controls.Add(panelExported);
            Controls.Add(panelDownload);
            Controls.Add(panelConnect);
            Controls.Add(statusStrip);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Margin = new Padding(3, 2, 3, 2);
            Name = "MainForm";
            Padding = new Padding(20, 0, 20, 0);
            Text = "Form1";
            Load += MainForm_Load;
            gbExportType.ResumeLayout(false);
            gbExportType.PerformLayout();
            statusStrip.ResumeLayout(false);
            statusStrip.PerformLayout();
            panelConnect.ResumeLayout(false);
            panelConnect.PerformLayout();
            panelDownload.ResumeLayout(false);
            panelDownload.PerformLayout();
            panelExported.ResumeLayout(false);
            panelExported.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
        private Button btnConnect;
        private GroupBox gbExportType;
        private RadioButton rbExportStandard;
        private RadioButton rbExportExtended;
        private CheckBox cbClearMemory;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel lblStatus1;
        private TextBox tbAtmosInfo;
        private Button btnExport;
        private Label lblAtmosInfo;
        private Panel panelConnect;
        private Panel panelDownload;
        private Panel panelExported;
        private TextBox tbExportedFile;
        private Label lblExported;
        private Button btnOpenFile;
        private CheckBox cbLog;
        private TextBox tbLog;
    }
}
