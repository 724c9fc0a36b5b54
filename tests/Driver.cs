namespace GetDKP.Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading;
	using System.Windows.Forms;

	/// <summary>
	/// Drives Form1 as a user would: through its controls, answering its modal dialogs.
	/// </summary>
	static class Driver
	{
		public static readonly string ProgramFolder =
			Path.GetDirectoryName(typeof(Form1).Assembly.Location);
		public static readonly string LuaFile = Path.Combine(ProgramFolder,"Nurfed_DKPPlayers.lua");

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

		// Clicks the button and answers each modal dialog that opens meanwhile; returns their captions.
		public static List<string> Click(Form1 form,string button,Action<Form> answer)
		{
			List<Form> answered = new List<Form>();
			List<string> captions = new List<string>();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += (sender,e) => {
				foreach(Form open in Application.OpenForms) {
					if(open == form)
						continue;
					// A dialog still open after its answer is given up on, so that no test hangs.
					if(answered.Contains(open)) {
						open.DialogResult = DialogResult.Cancel;
						continue;
					}
					answered.Add(open);
					captions.Add(open.Text);
					// Answered after this tick, since a dialog that opens another would hold the timer.
					open.BeginInvoke((MethodInvoker)(() => answer(open)));
					return;
				}
			};
			timer.Start();
			Find<Button>(form,button).PerformClick();
			timer.Stop();
			return captions;
		}

		// Serves body to every request on a free port of 127.0.0.1; returns the address to type.
		public static string Serve(string body)
		{
			string address = "http://127.0.0.1:"+FreePort()+"/";
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(address);
			listener.Start();
			Thread server = new Thread(() => {
				while(true) {
					HttpListenerContext context = listener.GetContext();
					byte[] bytes = Encoding.UTF8.GetBytes(body);
					context.Response.OutputStream.Write(bytes,0,bytes.Length);
					context.Response.Close();
				}
			});
			server.IsBackground = true;
			server.Start();
			return address+"dkp_list.php";
		}

		// An address on 127.0.0.1 where nothing listens.
		public static string Unserved()
		{
			return "http://127.0.0.1:"+FreePort()+"/dkp_list.php";
		}

		static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback,0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}
	}
}
