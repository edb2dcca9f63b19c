/*
 * Builds a license request text, shows it in a multiline box, and offers buttons that either call
 * LicenseChecker.Instance or start a shell target assembled from StringTable entries. The
 * constructor creates the controls only after LicenseChecker.Instance.InitializePaths() succeeds.
 * The licenseId field and the text box are always assigned together from one CreateRequest call,
 * so they hold the same request.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;

namespace ZenviNia.Forms
{
    public class requestLicense : Form
    {
        private IContainer components;
        internal TextBox licenseTextBox;
        private Button button1, button2, button3;
        private Label label1;
        internal string licenseId = "";
        private Button button5;
        public requestLicense()
        {
            // When path setup fails the constructor returns before InitializeComponent, so every
            // control field stays null, no handler is wired and the form opens with no controls.
            if (!LicenseChecker.Instance.InitializePaths())
                return;
            InitializeComponent();
            // This runs after InitializeComponent because label1 must exist before its text is
            // replaced on macOS.
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
                label1.Text = StringTable.hdl(8415);
            licenseId = licenseTextBox.Text = LicenseChecker.CreateRequest(ResourceStrings.AppSettingsFileName, ResourceStrings.DisplayName);
        }
        private void label1_Click(object sender, EventArgs e)
        {

        }
        private void button4_Click(object sender, EventArgs e)
        { Close(); }
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                Process process = new Process();
                string strCmdText = StringTable.hdl(8346);
                // The constructor normally fills licenseId, so this regenerates the request only
                // if CreateRequest returned an empty or null string.
                if (string.IsNullOrEmpty(licenseId))
                    licenseId = licenseTextBox.Text = LicenseChecker.CreateRequest(ResourceStrings.AppSettingsFileName, ResourceStrings.DisplayName);
                // The request text is appended to two table strings and the whole string is
                // started as a process file name. Any exception from building or starting it is
                // caught and dropped, so a failure shows nothing to the user.
                strCmdText += StringTable.hdl(8551) + licenseId;
                process.StartInfo.FileName = strCmdText;
                process.Start();
            }
            catch (Exception) { }
            return;
        }
        private void button2_Click(object sender, EventArgs e)
        { LicenseChecker.Instance.OpenPurchasePage(); }
        private void button3_Click(object sender, EventArgs e)
        { LicenseChecker.Instance.ImportLicenseFile(); }
        private void button4_Click1(object sender, EventArgs e)
        { Close(); }
        private void button5_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(StringTable.hdl(13708)) { UseShellExecute = true });
        }
        private void button6_Click(object sender, EventArgs e)
        {

            string url = StringTable.hdl(13933);
            string body = "";
            body += ResourceStrings.AppSettingsFileName + StringTable.hdl(13873) + ResourceStrings.DisplayName;
            // The settings file name and display name sit between table strings to form one
            // target, and UseShellExecute set to true hands it to the shell's default handler.
            System.Diagnostics.Process.Start(new ProcessStartInfo(url + StringTable.hdl(12642) + body + StringTable.hdl(12648)) { UseShellExecute = true });
        } 
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(requestLicense));
            this.licenseTextBox = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.button5 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // licenseTextBox
            // 
            this.licenseTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.licenseTextBox.Location = new System.Drawing.Point(13, 94);
            this.licenseTextBox.Margin = new System.Windows.Forms.Padding(4);
            this.licenseTextBox.Multiline = true;
            this.licenseTextBox.Name = "textBox1";
            this.licenseTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.licenseTextBox.Size = new System.Drawing.Size(1052, 489);
            this.licenseTextBox.TabIndex = 1;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(4, 15);
            this.button1.Margin = new System.Windows.Forms.Padding(4);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(356, 33);
            this.button1.TabIndex = 2;
            this.button1.Text = "Request License";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(601, 15);
            this.button2.Margin = new System.Windows.Forms.Padding(4);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(228, 33);
            this.button2.TabIndex = 4;
            this.button2.Text = "Log in";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(837, 15);
            this.button3.Margin = new System.Windows.Forms.Padding(4);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(197, 33);
            this.button3.TabIndex = 5;
            this.button3.Text = "Log out";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 63);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(798, 17);
            this.label1.TabIndex = 7;
            this.label1.Text = "Click [Request License] to create a License Request then send this to your ZenviNia reseller.";
            // 
            // button5
            // 
            this.button5.Location = new System.Drawing.Point(368, 15);
            this.button5.Margin = new System.Windows.Forms.Padding(4);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(225, 33);
            this.button5.TabIndex = 8;
            this.button5.Text = "mailto";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new System.EventHandler(this.button5_Click);
            // 
            // requestLicense
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1078, 597);
            this.Controls.Add(this.button5);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.licenseTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "requestLicense";
            this.Text = "ZenviNia License";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
