using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace VacuumCleaner.Tests
{
	/// <summary>
	/// A program's window run on an STA thread of its own, driven through its controls via Invoke.
	/// Dispose clicks the window's Reset button, so that port 8000 is free again, and closes it.
	/// </summary>
	class Window : IDisposable
	{
		public Form m_form;
		string m_strReset;

		public Window(Func<Form> create, string strReset)
		{
			m_strReset = strReset;
			// Each window writes its log.txt in a folder of its own.
			Environment.CurrentDirectory = ConsoleRun.NewFolder();
			ManualResetEvent shown = new ManualResetEvent(false);
			Thread thread = new Thread(() =>
			{
				m_form = create();
				m_form.Shown += (s, e) => shown.Set();
				Application.Run(m_form);
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			Assert.True(shown.WaitOne(30000));
		}

		public Control Find(string strName)
		{
			return m_form.Controls.Find(strName, true)[0];
		}

		public void Do(Action action)
		{
			m_form.Invoke(action);
		}

		public void Click(string strName)
		{
			Do(() => ((Button)Find(strName)).PerformClick());
		}

		public void Check(string strName, bool bChecked)
		{
			Do(() => ((CheckBox)Find(strName)).Checked = bChecked);
		}

		public string Text(string strName)
		{
			string strText = null;
			Do(() => strText = Find(strName).Text);
			return strText;
		}

		public bool Enabled(string strName)
		{
			bool bEnabled = false;
			Do(() => bEnabled = Find(strName).Enabled);
			return bEnabled;
		}

		/// <summary>Waits until the control shows strText; returns what it shows last.</summary>
		public string WaitText(string strName, string strText)
		{
			string strNow = Text(strName);
			for (int i = 0; i < 100 && strNow != strText; i++)
			{
				Thread.Sleep(100);
				strNow = Text(strName);
			}
			return strNow;
		}

		/// <summary>
		/// Clicks the button and answers each modal dialog that it opens, from a timer on the UI
		/// thread: the file-name box gets strFile, then Open or OK is clicked. Returns the text of a
		/// message box, or null.
		/// </summary>
		public string ClickThroughDialog(string strButton, string strFile)
		{
			string strMessage = null;
			ArrayList answered = new ArrayList();
			Do(() =>
			{
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
				timer.Interval = 200;
				timer.Tick += (s, e) =>
				{
					foreach (Form dialog in new ArrayList(Application.OpenForms))
					{
						if (dialog == m_form || !dialog.Visible || answered.Contains(dialog))
							continue;
						answered.Add(dialog);
						FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
						if (text != null)
							strMessage = (string)text.GetValue(dialog);
						foreach (Control control in dialog.Controls)
						{
							ComboBox box = control as ComboBox;
							if (box != null && box.GetType() == typeof(ComboBox) && box.DropDownStyle == ComboBoxStyle.DropDown)
								box.Text = strFile;
						}
						foreach (Control control in dialog.Controls)
							if (control is Button && (control.Text == "Open" || control.Text == "OK"))
								((Button)control).PerformClick();
					}
				};
				timer.Start();
				((Button)Find(strButton)).PerformClick();
				timer.Dispose();
			});
			return strMessage;
		}

		/// <summary>A private field of the form, such as its world.</summary>
		public object Field(string strName)
		{
			return m_form.GetType().GetField(strName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(m_form);
		}

		public void Dispose()
		{
			Click(m_strReset);
			Do(() => m_form.Close());
		}
	}
}
