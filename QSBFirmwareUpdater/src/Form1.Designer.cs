namespace QSBFirmwareUpdater
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.chkAutoDownloadConnectedDevice = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.grpDownload = new System.Windows.Forms.GroupBox();
            this.label11 = new System.Windows.Forms.Label();
            this.optUpgradeFirmwareFromEmbeddedEQUADFile = new System.Windows.Forms.RadioButton();
            this.lblUpdateEQUADToVersion = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.optUpgradeFirmwareFromEmbeddedEDIVIDEFile = new System.Windows.Forms.RadioButton();
            this.lblUpdateEDIVIDEToVersion = new System.Windows.Forms.Label();
            this.lblFirmwareStatus = new System.Windows.Forms.Label();
            this.lblUpgradeText = new System.Windows.Forms.Label();
            this.optUpgradeFirmwareFromFile = new System.Windows.Forms.RadioButton();
            this.btnDownloadFirmware = new System.Windows.Forms.Button();
            this.optUpgradeFirmwareFromEmbeddedQSBFile = new System.Windows.Forms.RadioButton();
            this.btnLocateFirmware = new System.Windows.Forms.Button();
            this.txtFirmwareFile = new System.Windows.Forms.TextBox();
            this.lblUpdateQSBToVersion = new System.Windows.Forms.Label();
            this.chkRestoreDeviceSettings = new System.Windows.Forms.CheckBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.label5 = new System.Windows.Forms.Label();
            this.lblModel = new System.Windows.Forms.Label();
            this.lblSerialNumber = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblBaudRate = new System.Windows.Forms.Label();
            this.lblLastSerialNumberUpdated = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.EventLogList = new System.Windows.Forms.ListBox();
            this.btnClearHistory = new System.Windows.Forms.Button();
            this.lblNotice = new System.Windows.Forms.Label();
            this.cbPorts = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.lblPCBVersion = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.grpDownload.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkAutoDownloadConnectedDevice
            // 
            this.chkAutoDownloadConnectedDevice.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkAutoDownloadConnectedDevice.AutoSize = true;
            this.chkAutoDownloadConnectedDevice.Location = new System.Drawing.Point(12, 574);
            this.chkAutoDownloadConnectedDevice.Name = "chkAutoDownloadConnectedDevice";
            this.chkAutoDownloadConnectedDevice.Size = new System.Drawing.Size(240, 17);
            this.chkAutoDownloadConnectedDevice.TabIndex = 12;
            this.chkAutoDownloadConnectedDevice.TabStop = false;
            this.chkAutoDownloadConnectedDevice.Text = "&Auto download firmware to connected device";
            this.chkAutoDownloadConnectedDevice.UseVisualStyleBackColor = true;
            this.chkAutoDownloadConnectedDevice.CheckedChanged += new System.EventHandler(this.chkAutoDownloadConnectedDevice_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(13, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "COM Port:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(211, 12);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(49, 16);
            this.label2.TabIndex = 4;
            this.label2.Text = "Model:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(163, 35);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(97, 16);
            this.label3.TabIndex = 6;
            this.label3.Text = "Serial Number:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(465, 12);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(57, 16);
            this.label4.TabIndex = 8;
            this.label4.Text = "Version:";
            // 
            // grpDownload
            // 
            this.grpDownload.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grpDownload.Controls.Add(this.label8);
            this.grpDownload.Controls.Add(this.label11);
            this.grpDownload.Controls.Add(this.optUpgradeFirmwareFromEmbeddedEQUADFile);
            this.grpDownload.Controls.Add(this.lblUpdateEQUADToVersion);
            this.grpDownload.Controls.Add(this.label6);
            this.grpDownload.Controls.Add(this.optUpgradeFirmwareFromEmbeddedEDIVIDEFile);
            this.grpDownload.Controls.Add(this.lblUpdateEDIVIDEToVersion);
            this.grpDownload.Controls.Add(this.lblFirmwareStatus);
            this.grpDownload.Controls.Add(this.lblUpgradeText);
            this.grpDownload.Controls.Add(this.optUpgradeFirmwareFromFile);
            this.grpDownload.Controls.Add(this.btnDownloadFirmware);
            this.grpDownload.Controls.Add(this.optUpgradeFirmwareFromEmbeddedQSBFile);
            this.grpDownload.Controls.Add(this.btnLocateFirmware);
            this.grpDownload.Controls.Add(this.txtFirmwareFile);
            this.grpDownload.Controls.Add(this.lblUpdateQSBToVersion);
            this.grpDownload.Enabled = false;
            this.grpDownload.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpDownload.Location = new System.Drawing.Point(9, 145);
            this.grpDownload.Name = "grpDownload";
            this.grpDownload.Size = new System.Drawing.Size(602, 184);
            this.grpDownload.TabIndex = 14;
            this.grpDownload.TabStop = false;
            this.grpDownload.Text = "Update Firmware";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.ForeColor = System.Drawing.Color.MediumBlue;
            this.label11.Location = new System.Drawing.Point(212, 70);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(0, 16);
            this.label11.TabIndex = 18;
            // 
            // optUpgradeFirmwareFromEmbeddedEQUADFile
            // 
            this.optUpgradeFirmwareFromEmbeddedEQUADFile.AutoSize = true;
            this.optUpgradeFirmwareFromEmbeddedEQUADFile.Enabled = false;
            this.optUpgradeFirmwareFromEmbeddedEQUADFile.Location = new System.Drawing.Point(23, 92);
            this.optUpgradeFirmwareFromEmbeddedEQUADFile.Name = "optUpgradeFirmwareFromEmbeddedEQUADFile";
            this.optUpgradeFirmwareFromEmbeddedEQUADFile.Size = new System.Drawing.Size(149, 20);
            this.optUpgradeFirmwareFromEmbeddedEQUADFile.TabIndex = 16;
            this.optUpgradeFirmwareFromEmbeddedEQUADFile.Text = "To EQUAD Version: ";
            this.optUpgradeFirmwareFromEmbeddedEQUADFile.UseVisualStyleBackColor = true;
            // 
            // lblUpdateEQUADToVersion
            // 
            this.lblUpdateEQUADToVersion.AutoSize = true;
            this.lblUpdateEQUADToVersion.Location = new System.Drawing.Point(171, 94);
            this.lblUpdateEQUADToVersion.Name = "lblUpdateEQUADToVersion";
            this.lblUpdateEQUADToVersion.Size = new System.Drawing.Size(15, 16);
            this.lblUpdateEQUADToVersion.TabIndex = 17;
            this.lblUpdateEQUADToVersion.Text = "?";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.ForeColor = System.Drawing.Color.MediumBlue;
            this.label6.Location = new System.Drawing.Point(200, 47);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(0, 16);
            this.label6.TabIndex = 12;
            // 
            // optUpgradeFirmwareFromEmbeddedEDIVIDEFile
            // 
            this.optUpgradeFirmwareFromEmbeddedEDIVIDEFile.AutoSize = true;
            this.optUpgradeFirmwareFromEmbeddedEDIVIDEFile.Enabled = false;
            this.optUpgradeFirmwareFromEmbeddedEDIVIDEFile.Location = new System.Drawing.Point(23, 66);
            this.optUpgradeFirmwareFromEmbeddedEDIVIDEFile.Name = "optUpgradeFirmwareFromEmbeddedEDIVIDEFile";
            this.optUpgradeFirmwareFromEmbeddedEDIVIDEFile.Size = new System.Drawing.Size(154, 20);
            this.optUpgradeFirmwareFromEmbeddedEDIVIDEFile.TabIndex = 10;
            this.optUpgradeFirmwareFromEmbeddedEDIVIDEFile.Text = "To EDIVIDE Version: ";
            this.optUpgradeFirmwareFromEmbeddedEDIVIDEFile.UseVisualStyleBackColor = true;
            // 
            // lblUpdateEDIVIDEToVersion
            // 
            this.lblUpdateEDIVIDEToVersion.AutoSize = true;
            this.lblUpdateEDIVIDEToVersion.Location = new System.Drawing.Point(175, 68);
            this.lblUpdateEDIVIDEToVersion.Name = "lblUpdateEDIVIDEToVersion";
            this.lblUpdateEDIVIDEToVersion.Size = new System.Drawing.Size(15, 16);
            this.lblUpdateEDIVIDEToVersion.TabIndex = 11;
            this.lblUpdateEDIVIDEToVersion.Text = "?";
            // 
            // lblFirmwareStatus
            // 
            this.lblFirmwareStatus.AutoSize = true;
            this.lblFirmwareStatus.ForeColor = System.Drawing.Color.MediumBlue;
            this.lblFirmwareStatus.Location = new System.Drawing.Point(177, 21);
            this.lblFirmwareStatus.Name = "lblFirmwareStatus";
            this.lblFirmwareStatus.Size = new System.Drawing.Size(0, 16);
            this.lblFirmwareStatus.TabIndex = 9;
            // 
            // lblUpgradeText
            // 
            this.lblUpgradeText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblUpgradeText.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUpgradeText.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblUpgradeText.Location = new System.Drawing.Point(62, 153);
            this.lblUpgradeText.Name = "lblUpgradeText";
            this.lblUpgradeText.Size = new System.Drawing.Size(451, 28);
            this.lblUpgradeText.TabIndex = 4;
            this.lblUpgradeText.Text = "Updating Firmware... Please Wait.";
            this.lblUpgradeText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblUpgradeText.Visible = false;
            // 
            // optUpgradeFirmwareFromFile
            // 
            this.optUpgradeFirmwareFromFile.AutoSize = true;
            this.optUpgradeFirmwareFromFile.Location = new System.Drawing.Point(7, 128);
            this.optUpgradeFirmwareFromFile.Name = "optUpgradeFirmwareFromFile";
            this.optUpgradeFirmwareFromFile.Size = new System.Drawing.Size(51, 20);
            this.optUpgradeFirmwareFromFile.TabIndex = 1;
            this.optUpgradeFirmwareFromFile.Text = "File:";
            this.optUpgradeFirmwareFromFile.UseVisualStyleBackColor = true;
            this.optUpgradeFirmwareFromFile.CheckedChanged += new System.EventHandler(this.optUpgradeFirmwareFromFile_CheckedChanged);
            // 
            // btnDownloadFirmware
            // 
            this.btnDownloadFirmware.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDownloadFirmware.AutoSize = true;
            this.btnDownloadFirmware.Enabled = false;
            this.btnDownloadFirmware.Location = new System.Drawing.Point(519, 155);
            this.btnDownloadFirmware.Name = "btnDownloadFirmware";
            this.btnDownloadFirmware.Size = new System.Drawing.Size(77, 26);
            this.btnDownloadFirmware.TabIndex = 5;
            this.btnDownloadFirmware.Text = "Update...";
            this.btnDownloadFirmware.UseVisualStyleBackColor = true;
            this.btnDownloadFirmware.Click += new System.EventHandler(this.btnDownloadFirmware_Click);
            // 
            // optUpgradeFirmwareFromEmbeddedQSBFile
            // 
            this.optUpgradeFirmwareFromEmbeddedQSBFile.AutoSize = true;
            this.optUpgradeFirmwareFromEmbeddedQSBFile.Checked = true;
            this.optUpgradeFirmwareFromEmbeddedQSBFile.Location = new System.Drawing.Point(7, 19);
            this.optUpgradeFirmwareFromEmbeddedQSBFile.Name = "optUpgradeFirmwareFromEmbeddedQSBFile";
            this.optUpgradeFirmwareFromEmbeddedQSBFile.Size = new System.Drawing.Size(129, 20);
            this.optUpgradeFirmwareFromEmbeddedQSBFile.TabIndex = 0;
            this.optUpgradeFirmwareFromEmbeddedQSBFile.TabStop = true;
            this.optUpgradeFirmwareFromEmbeddedQSBFile.Text = "To QSB Version: ";
            this.optUpgradeFirmwareFromEmbeddedQSBFile.UseVisualStyleBackColor = true;
            this.optUpgradeFirmwareFromEmbeddedQSBFile.CheckedChanged += new System.EventHandler(this.optUpgradeFirmwareFromEmbeddedQSBFile_CheckedChanged);
            // 
            // btnLocateFirmware
            // 
            this.btnLocateFirmware.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLocateFirmware.Enabled = false;
            this.btnLocateFirmware.Location = new System.Drawing.Point(569, 127);
            this.btnLocateFirmware.Name = "btnLocateFirmware";
            this.btnLocateFirmware.Size = new System.Drawing.Size(27, 23);
            this.btnLocateFirmware.TabIndex = 3;
            this.btnLocateFirmware.Text = "...";
            this.btnLocateFirmware.UseVisualStyleBackColor = true;
            this.btnLocateFirmware.Click += new System.EventHandler(this.btnLocateFirmware_Click);
            // 
            // txtFirmwareFile
            // 
            this.txtFirmwareFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFirmwareFile.Enabled = false;
            this.txtFirmwareFile.Location = new System.Drawing.Point(62, 127);
            this.txtFirmwareFile.Name = "txtFirmwareFile";
            this.txtFirmwareFile.Size = new System.Drawing.Size(505, 22);
            this.txtFirmwareFile.TabIndex = 2;
            this.txtFirmwareFile.TextChanged += new System.EventHandler(this.txtFirmwareFile_TextChanged);
            // 
            // lblUpdateQSBToVersion
            // 
            this.lblUpdateQSBToVersion.AutoSize = true;
            this.lblUpdateQSBToVersion.Location = new System.Drawing.Point(136, 21);
            this.lblUpdateQSBToVersion.Name = "lblUpdateQSBToVersion";
            this.lblUpdateQSBToVersion.Size = new System.Drawing.Size(15, 16);
            this.lblUpdateQSBToVersion.TabIndex = 8;
            this.lblUpdateQSBToVersion.Text = "?";
            // 
            // chkRestoreDeviceSettings
            // 
            this.chkRestoreDeviceSettings.AutoSize = true;
            this.chkRestoreDeviceSettings.Checked = true;
            this.chkRestoreDeviceSettings.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkRestoreDeviceSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkRestoreDeviceSettings.Location = new System.Drawing.Point(9, 69);
            this.chkRestoreDeviceSettings.Name = "chkRestoreDeviceSettings";
            this.chkRestoreDeviceSettings.Size = new System.Drawing.Size(554, 20);
            this.chkRestoreDeviceSettings.TabIndex = 13;
            this.chkRestoreDeviceSettings.Text = "Restore device settings after download. Not available when updating to or from E-" +
    "Device.";
            this.chkRestoreDeviceSettings.UseVisualStyleBackColor = true;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(6, 35);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(75, 16);
            this.label5.TabIndex = 2;
            this.label5.Text = "Baud Rate:";
            // 
            // lblModel
            // 
            this.lblModel.AutoSize = true;
            this.lblModel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblModel.Location = new System.Drawing.Point(259, 12);
            this.lblModel.Name = "lblModel";
            this.lblModel.Size = new System.Drawing.Size(15, 16);
            this.lblModel.TabIndex = 5;
            this.lblModel.Text = "?";
            // 
            // lblSerialNumber
            // 
            this.lblSerialNumber.AutoSize = true;
            this.lblSerialNumber.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSerialNumber.Location = new System.Drawing.Point(259, 36);
            this.lblSerialNumber.Name = "lblSerialNumber";
            this.lblSerialNumber.Size = new System.Drawing.Size(15, 16);
            this.lblSerialNumber.TabIndex = 7;
            this.lblSerialNumber.Text = "?";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVersion.Location = new System.Drawing.Point(522, 12);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(15, 16);
            this.lblVersion.TabIndex = 9;
            this.lblVersion.Text = "?";
            // 
            // lblBaudRate
            // 
            this.lblBaudRate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBaudRate.Location = new System.Drawing.Point(80, 36);
            this.lblBaudRate.Name = "lblBaudRate";
            this.lblBaudRate.Size = new System.Drawing.Size(61, 19);
            this.lblBaudRate.TabIndex = 3;
            this.lblBaudRate.Text = "?";
            // 
            // lblLastSerialNumberUpdated
            // 
            this.lblLastSerialNumberUpdated.AutoSize = true;
            this.lblLastSerialNumberUpdated.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLastSerialNumberUpdated.Location = new System.Drawing.Point(522, 35);
            this.lblLastSerialNumberUpdated.Name = "lblLastSerialNumberUpdated";
            this.lblLastSerialNumberUpdated.Size = new System.Drawing.Size(15, 16);
            this.lblLastSerialNumberUpdated.TabIndex = 11;
            this.lblLastSerialNumberUpdated.Text = "?";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(341, 35);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(181, 16);
            this.label7.TabIndex = 10;
            this.label7.Text = "Last Serial Number Updated:";
            // 
            // EventLogList
            // 
            this.EventLogList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.EventLogList.BackColor = System.Drawing.SystemColors.Window;
            this.EventLogList.FormattingEnabled = true;
            this.EventLogList.Location = new System.Drawing.Point(9, 335);
            this.EventLogList.Name = "EventLogList";
            this.EventLogList.Size = new System.Drawing.Size(602, 173);
            this.EventLogList.TabIndex = 16;
            // 
            // btnClearHistory
            // 
            this.btnClearHistory.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClearHistory.AutoSize = true;
            this.btnClearHistory.Enabled = false;
            this.btnClearHistory.Location = new System.Drawing.Point(534, 514);
            this.btnClearHistory.Name = "btnClearHistory";
            this.btnClearHistory.Size = new System.Drawing.Size(77, 23);
            this.btnClearHistory.TabIndex = 17;
            this.btnClearHistory.Text = "Clear";
            this.btnClearHistory.UseVisualStyleBackColor = true;
            this.btnClearHistory.Click += new System.EventHandler(this.btnClearHistory_Click);
            // 
            // lblNotice
            // 
            this.lblNotice.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNotice.Location = new System.Drawing.Point(6, 99);
            this.lblNotice.Name = "lblNotice";
            this.lblNotice.Size = new System.Drawing.Size(605, 35);
            this.lblNotice.TabIndex = 8;
            this.lblNotice.Text = "Note: Updating the firmware will cause the command response format to be set to f" +
    "actory default which includes Carriage Return, Line Feed, and spaces placed betw" +
    "een fields.";
            // 
            // cbPorts
            // 
            this.cbPorts.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbPorts.FormattingEnabled = true;
            this.cbPorts.Location = new System.Drawing.Point(80, 9);
            this.cbPorts.Name = "cbPorts";
            this.cbPorts.Size = new System.Drawing.Size(73, 24);
            this.cbPorts.TabIndex = 18;
            this.cbPorts.SelectedIndexChanged += new System.EventHandler(this.cbPorts_SelectedIndexChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.label8.Location = new System.Drawing.Point(20, 47);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(377, 16);
            this.label8.TabIndex = 19;
            this.label8.Text = "Available only to QSB-M devices with PCB version D or higher.";
            // 
            // lblPCBVersion
            // 
            this.lblPCBVersion.AutoSize = true;
            this.lblPCBVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPCBVersion.Location = new System.Drawing.Point(427, 12);
            this.lblPCBVersion.Name = "lblPCBVersion";
            this.lblPCBVersion.Size = new System.Drawing.Size(15, 16);
            this.lblPCBVersion.TabIndex = 20;
            this.lblPCBVersion.Text = "?";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label10.Location = new System.Drawing.Point(341, 12);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(87, 16);
            this.label10.TabIndex = 19;
            this.label10.Text = "PCB Version:";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(619, 543);
            this.Controls.Add(this.lblPCBVersion);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.cbPorts);
            this.Controls.Add(this.btnClearHistory);
            this.Controls.Add(this.EventLogList);
            this.Controls.Add(this.lblLastSerialNumberUpdated);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.lblBaudRate);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.grpDownload);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblSerialNumber);
            this.Controls.Add(this.lblNotice);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lblModel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkRestoreDeviceSettings);
            this.Controls.Add(this.chkAutoDownloadConnectedDevice);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(635, 400);
            this.Name = "Form1";
            this.Text = "QSB Firmware Updater";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyUp);
            this.grpDownload.ResumeLayout(false);
            this.grpDownload.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox chkAutoDownloadConnectedDevice;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox grpDownload;
        private System.Windows.Forms.RadioButton optUpgradeFirmwareFromFile;
        private System.Windows.Forms.Button btnDownloadFirmware;
        private System.Windows.Forms.RadioButton optUpgradeFirmwareFromEmbeddedQSBFile;
        private System.Windows.Forms.Button btnLocateFirmware;
        private System.Windows.Forms.TextBox txtFirmwareFile;
        private System.Windows.Forms.CheckBox chkRestoreDeviceSettings;
        private System.Windows.Forms.Label lblUpgradeText;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lblModel;
        private System.Windows.Forms.Label lblSerialNumber;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblBaudRate;
        private System.Windows.Forms.Label lblLastSerialNumberUpdated;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ListBox EventLogList;
        private System.Windows.Forms.Button btnClearHistory;
        private System.Windows.Forms.Label lblNotice;
        private System.Windows.Forms.ComboBox cbPorts;
        private System.Windows.Forms.Label lblUpdateQSBToVersion;
        private System.Windows.Forms.Label lblFirmwareStatus;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.RadioButton optUpgradeFirmwareFromEmbeddedEQUADFile;
        private System.Windows.Forms.Label lblUpdateEQUADToVersion;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.RadioButton optUpgradeFirmwareFromEmbeddedEDIVIDEFile;
        private System.Windows.Forms.Label lblUpdateEDIVIDEToVersion;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label lblPCBVersion;
        private System.Windows.Forms.Label label10;
    }
}
