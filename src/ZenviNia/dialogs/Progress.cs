/*
 * Shows a progress dialog whose bar is driven through write-only properties, with a Cancel button
 * that only sets a flag. Nothing stops the caller's work automatically, so the caller must poll
 * Cancelled between steps and end the work itself. The button is both the form's CancelButton and
 * a DialogResult.Cancel button, so Escape or a click sets the flag and, when the dialog is shown
 * with ShowDialog, also closes it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZenviNia.dialogs
{
    public class Progress : Form
    {
        /// <summary>
        /// Nothing resets this flag, so a reused instance stays cancelled.
        /// </summary>
        private bool FCANCEL = false;
        private IContainer components;
        private ProgressBar progressBar1;
        private Button Cancel_btn;
        public Progress()
        {
            initializecomponents();
        }
        private void Cancel_btn_Click(object sender, EventArgs e)
        { FCANCEL = true; }
        internal bool Cancelled { get { return FCANCEL; } }
        /// <summary>
        /// Set this before ProgressValue, because ProgressBar.Value throws
        /// ArgumentOutOfRangeException for values outside Minimum..Maximum.
        /// </summary>
        internal int ProgressMaximum { set { progressBar1.Maximum = value; } }
        internal int ProgressValue { set { progressBar1.Value = value; } }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// The constructor calls this once to create, size and wire both controls.
        /// </summary>
        private void initializecomponents()
        {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.Cancel_btn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(3, 3);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(308, 23);
            this.progressBar1.TabIndex = 0;
            // 
            // Cancel_btn
            // 
            this.Cancel_btn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel_btn.Location = new System.Drawing.Point(225, 32);
            this.Cancel_btn.Name = "Cancel_btn";
            this.Cancel_btn.Size = new System.Drawing.Size(75, 23);
            this.Cancel_btn.TabIndex = 1;
            this.Cancel_btn.Text = "Cancel";
            this.Cancel_btn.UseVisualStyleBackColor = true;
            this.Cancel_btn.Click += new System.EventHandler(this.Cancel_btn_Click);
            // 
            // Progress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            // Making the button the CancelButton means Escape performs its click, so the flag is
            // set as well.
            this.CancelButton = this.Cancel_btn;
            this.ClientSize = new System.Drawing.Size(312, 58);
            this.Controls.Add(this.Cancel_btn);
            this.Controls.Add(this.progressBar1);
            // The tool-window border gives a small caption bar and lets the user resize the
            // dialog.
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "Progress";
            this.Text = "Progress";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
