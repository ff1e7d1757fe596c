using System;
using System.Reflection;
using System.Windows.Forms;

namespace nrf24l01ec.Tests
{
	/// <summary>
	/// Reaches a window's controls and handlers as a user's clicks would, and answers the modal
	/// dialogs a click opens.
	/// </summary>
	static class Ui
	{
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public static T Get<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, Any).GetValue(o);
		}

		public static void Set(object o, string name, object value)
		{
			o.GetType().GetField(name, Any).SetValue(o, value);
		}

		public static void Call(object o, string name, params object[] args)
		{
			o.GetType().GetMethod(name, Any).Invoke(o, args);
		}

		public static void Click(object form, string button)
		{
			Get<Button>(form, button).PerformClick();
		}

		/// <summary>
		/// A mouse click on a check box: it toggles, then MouseUp reaches the handlers.
		/// </summary>
		public static void MouseClick(CheckBox box)
		{
			box.Checked = !box.Checked;
			typeof(Control).GetMethod("OnMouseUp", Any).Invoke(box, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) });
		}

		/// <summary>
		/// Runs answer on the first open modal form of type T, from a timer ticking inside the modal loop
		/// that the action starts.
		/// </summary>
		public static void Answer<T>(Action action, Action<T> answer) where T : Form
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form is T && form.Modal)
					{
						timer.Stop();
						answer((T)form);
						return;
					}
				}
			};
			timer.Start();
			try { action(); }
			finally { timer.Dispose(); }
		}

		/// <summary>
		/// Lets the message loop run for a while, so timers tick.
		/// </summary>
		public static void Pump(int ms)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}
	}
}
