using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Runs ProjectTrackingConfig.exe, which lies beside this program (so that it finds its Web.config
/// there), through its Main with this program's arguments, and works its forms by the steps read
/// from standard input, one at a time: "set name text" types into a control, "click name" clicks a
/// button, checks a radio button, toggles a check box or selects a tab page, "print name" prints
/// the control's text (a tab control's selected page), "answer Yes" chooses the button for the next
/// message box (OK otherwise), "file path" the file for the next file dialog. Prints each message
/// box as "box: text".
/// </summary>
static class Program
{
	static Queue<string> steps;
	static string answer = "OK", file;
	static bool busy;

	[STAThread]
	static void Main(string[] args)
	{
		steps = new Queue<string>(Console.In.ReadToEnd().Replace("\r", "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
		Timer timer = new Timer { Interval = 100 };
		timer.Tick += Tick;
		timer.Start();
		Assembly.LoadFrom(Path.Combine(Application.StartupPath, "ProjectTrackingConfig.exe")).EntryPoint.Invoke(null, new object[] { args });
	}

	static void Tick(object sender, EventArgs e)
	{
		for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
		{
			Form form = Application.OpenForms[i];
			Type type = form.GetType();
			if (type.Name == "MessageBoxForm")
			{
				Console.WriteLine("box: " + type.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
				form.DialogResult = (DialogResult)Enum.Parse(typeof(DialogResult), answer);
				answer = "OK";
				return;
			}
			if (type.Name == "DialogForm" && file != null)
			{
				Button open = null;
				foreach (Control c in form.Controls)
				{
					if (c.GetType() == typeof(ComboBox) && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown)
						c.Text = file;
					else if (c is Button && c.Text == "Open")
						open = (Button)c;
				}
				file = null;
				form.BeginInvoke((MethodInvoker)open.PerformClick);
				return;
			}
		}
		if (busy || steps.Count == 0)
			return;
		busy = true;
		// Run outside this handler: a timer does not tick again until its handler returns, and the
		// step may open a modal dialog.
		string[] step = steps.Dequeue().Split(new[] { ' ' }, 3);
		Application.OpenForms[0].BeginInvoke((MethodInvoker)delegate { Do(step); busy = false; });
	}

	static void Do(string[] step)
	{
		try
		{
			if (step[0] == "answer")
				answer = step[1];
			else if (step[0] == "file")
				file = step[1];
			else
			{
				Control c = Find(step[1]);
				if (step[0] == "set")
					c.Text = step.Length > 2 ? step[2] : "";
				else if (step[0] == "print")
					Console.WriteLine(step[1] + ": " + (c is TabControl ? ((TabControl)c).SelectedTab.Text : c.Text));
				else if (c is Button)
					((Button)c).PerformClick();
				else if (c is RadioButton)
					((RadioButton)c).Checked = true;
				else if (c is CheckBox)
					((CheckBox)c).Checked = !((CheckBox)c).Checked;
				else
					((TabControl)c.Parent).SelectedTab = (TabPage)c;
			}
		}
		catch (Exception x)
		{
			Console.WriteLine("error: " + x);
			Environment.Exit(99);
		}
	}

	static Control Find(string name)
	{
		for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
		{
			Control[] found = Application.OpenForms[i].Controls.Find(name, true);
			if (found.Length > 0)
				return found[0];
		}
		throw new ArgumentException("no control " + name);
	}
}
