/*
 * Shows a modal dialog with license text read from a file beside the running assembly, and returns
 * true only when OK is clicked. OK starts disabled, and ticking the request checkbox enables it.
 * Cancel returns false. The button row sits above the read-only text area.
 */
using System;
using System.IO;
using System.Reflection;
using Eto.Drawing;
using Eto.Forms;

internal class LicenseAgreementDialog : Dialog<bool>
{
	public LicenseAgreementDialog()
	{
		base.Padding = new Padding(5);
		// Preset to false so that closing the window any way other than OK returns false from
		// ShowModal.
		base.Result = false;
		base.Title = "ZenviNia's Rhino License";
		base.Height = 600;
		base.Width = 1000;
		base.WindowStyle = WindowStyle.Default;
		Padding padding = new Padding(5, 10, 5, 5);
		Size spacing = new Size(5, 5);
		base.DefaultButton = new Button
		{
			Text = "OK"
		};
		base.DefaultButton.Click += new EventHandler<EventArgs>(OnOkClick);
		// Only OnRequestCheckedChanged enables this button, so the user must tick the checkbox
		// before accepting.
		base.DefaultButton.Enabled = false;
		base.AbortButton = new Button
		{
			Text = "Cancel"
		};
		base.AbortButton.Click += new EventHandler<EventArgs>(OnCancelClick);
		TextArea textArea = new TextArea
		{
			ReadOnly = true,
			Text = "No license located"
		};
		// Any failure, such as a missing file or a read error, is swallowed, and the placeholder
		// text stays.
		try
		{
			string text = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			text = Path.Combine(text, "ZenviNiaLicense.xml");
			textArea.Text = File.ReadAllText(text);
		}
		catch (Exception)
		{
		}
		TableLayout content = new TableLayout
		{
			Padding = padding,
			Spacing = spacing,
			Rows = 
			{
				new TableRow(textArea)
			}
		};
		CheckBox checkBox = new CheckBox
		{
			Text = "Request License via internet",
			Checked = false
		};
		checkBox.CheckedChanged += new EventHandler<EventArgs>(OnRequestCheckedChanged);

		TableLayout content2 = new TableLayout
		{
			Padding = padding,
			Spacing = spacing,
			Rows = 
			{
				new TableRow(base.DefaultButton, base.AbortButton, checkBox)
			}
		};
		TableLayout content3 = new TableLayout
		{
			Padding = new Eto.Drawing.Padding(5),
			Spacing = new Size(5, 5),
			Rows = 
			{
				new TableRow(content2),
				new TableRow(content)
			}
		};
		base.Content = content3;
	}

	private void OnRequestCheckedChanged(object sender, EventArgs e)
	{
		Eto.Forms.CheckBox checkBox = sender as Eto.Forms.CheckBox;
		Eto.Forms.CheckBox checkBox2 = checkBox;
		// Checked is a nullable bool, so comparing it to true also rules out null; clearing the
		// box leaves OK enabled.
		if (checkBox2 != null && checkBox2.Checked == true)
		{
			base.DefaultButton.Enabled = true;
		}
	}

	private void OnOkClick(object sender, EventArgs e)
	{
		base.Close(result: true);
	}

	private void OnCancelClick(object sender, EventArgs e)
	{
		base.Close(result: false);
	}
}
