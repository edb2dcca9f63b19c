/*
 * Shows a utility dialog with a license request built by LicenseManager.GetRequestXml and offers
 * ways to send it. The text area shows mailing instructions and the request. Copy and Email pass a
 * mailto address to the system, and OK opens the data folder and imports the license file.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime;
using System.Diagnostics;

namespace ZenviNia.Forms
{
    public class requestLicense : Eto.Forms.Dialog<bool>
    {
        TextArea textArea;
        Label lblInstructions;
        public requestLicense()
        {
            textArea = new TextArea();
            lblInstructions = new Label();
            Title = "ZenviNia Manager";
            Padding = new Eto.Drawing.Padding(5);
            Result = false;
            Height = 600;
            Width = 1000;
            WindowStyle = WindowStyle.Utility;

            Eto.Drawing.Padding p = new Eto.Drawing.Padding(5, 10, 5, 5);
            Eto.Drawing.Size s = new Eto.Drawing.Size(5, 5);
            Button btnCopy = new Button() { Text = "Copy" };
            btnCopy.Click += (sender, e) => { copy(); };
            Button btnEmail = new Button() { Text = "Email" };
            btnEmail.Click += (sender, e) => { email(); };
            Button btnOK = new Button() { Text = "OK" };
            btnOK.Click += (sender, e) => { LicenseManager.Current.OpenDataFolder(); };
            Button btnCancel = new Button() { Text = "Cancel" };
            // This second handler is also attached to btnOK, so clicking OK runs OpenDataFolder
            // and then ImportLicenseFile, in the order they were added.
            btnOK.Click += (sender, e) => { LicenseManager.Current.ImportLicenseFile(); };

            TableLayout mainButtons = new TableLayout() { Padding = p, Spacing = s, Rows = { new TableRow(btnCopy, btnEmail, btnOK, btnCancel, null) } };
            // copy() rebuilds the request from the same two StringTable values, so both show the
            // same text while those values hold.
            string msg = LicenseManager.GetRequestXml(StringTable.FirstText, StringTable.StoredText);
            textArea.Text = "Please copy and email to license@licensing.example and attach a file named ggUserData.bin found in the %AppData%/ZenviNia folder\n" + msg;
            textArea.ReadOnly = true;
            lblInstructions.Text = "Click OK when license has been saved to the ZenviNia folder.";
            TableLayout text = new TableLayout() { Padding = p, Spacing = s, Rows = { new TableRow(textArea) } };

            Content = new TableLayout() { Padding = new Padding(5), Spacing = new Size(5, 5), Rows = { new TableRow(mainButtons), new TableRow(lblInstructions), new TableRow(text) } };
        }
        private void copy()
        {
            string msg = LicenseManager.GetRequestXml(StringTable.FirstText, StringTable.StoredText);
            textArea.Text = "Message copied to clipboard:\n" + msg;
            try
            {
                // The mailto string, with the request appended as the body, is started as a
                // process so the system hands it to its mail handler. Any exception falls through
                // to the catch block.
                Process proc = new Process();
                string cmd = "mailto:license@licensing.example&subject=GGLicense";
                cmd += "body=" + msg;
                proc.StartInfo.FileName = cmd;
                proc.Start();
            }
            catch
            {
                // On macOS only the label changes. Elsewhere the request is placed on the Windows
                // Forms clipboard so it can be pasted by hand.
                if (HostUtils.RunningOnOSX)
                    lblInstructions.Text = "ZenviNia Manager doesn't work properly from Rh8 on Apple. Ducks and Opossums have been notified. You may still try to manually copy from box above";
                else
                {
                    System.Windows.Forms.Clipboard.SetText(msg);
                    lblInstructions.Text = "Select in box above and paste in email (clipboard has been directed already).";
                }
            }
        }
        private void email()
        {
            // UseShellExecute lets the OS open the mailto URI in the default mail client. This
            // message has only a subject and no request text.
            var psi = new ProcessStartInfo("mailto:license@licensing.example?subject=License Request") { UseShellExecute = true };
            Process.Start(psi);
        }
    }
}
