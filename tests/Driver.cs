// The tests share the registry and the UI, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GetDKP.Tests
{
	using System;
	using System.IO;
	using System.Threading;
	using System.Windows.Forms;

	/// <summary>
	/// Drives Form1 as a user would: through its controls, answering its modal dialogs.
	/// </summary>
	static class Driver
	{
		public static readonly string ProgramFolder =
			Path.GetDirectoryName(typeof(Form1).Assembly.Location);

		// Each test gets a UI thread of its own, since Launch ends with Application.Exit.
		public static void OnUiThread(ThreadStart body)
		{
			Exception failure = null;
			Thread thread = new Thread(() => {
				try { body(); } catch(Exception ex) { failure = ex; }
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if(failure != null)
				throw new Exception("UI thread failed",failure);
		}

		public static Form1 Start()
		{
			Form1 form = new Form1();
			form.Show();
			return form;
		}

		public static T Find<T>(Control parent,string name) where T : Control
		{
			return (T)parent.Controls.Find(name,true)[0];
		}
	}
}
