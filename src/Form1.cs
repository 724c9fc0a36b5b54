/*
 * A Windows Forms launcher that downloads a text file from a web address typed by the user and
 * saves it as a .lua file next to the program's own assembly, then starts a chosen executable.
 * Both text boxes save their value to the current user's registry whenever the text changes, and
 * the load handler restores those values. A download can run alone or as the first step of
 * launching. When launching, a failed download can be retried up to five more times on request,
 * and the executable is started whatever the download outcome. After starting it, the form waits
 * two seconds and exits the application.
 */
namespace GetDKP
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using System.Diagnostics;
	using System.Net;
	using System.Threading;
	using Microsoft.Win32;
	

	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// The registry helpers split this path on backslashes and walk it one segment at a time
		/// below HKEY_CURRENT_USER.
		/// </summary>
		const string RegKey = @"Software\DorvoNex\GetDKP";
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtWebAddress;
		private System.Windows.Forms.TextBox txtWoWPath;
		private System.Windows.Forms.CheckBox cbUpdate;
		private System.Windows.Forms.Button btnLaunch;
		private System.Windows.Forms.Button btnGetLua;
		private System.Windows.Forms.Label lblLuaTarget;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private OpenFileDialog openFileDialog1;

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set once in Form1_Load. Both download paths write to this file, replacing whatever was
		/// there.
		/// </summary>
		private string luaPath = "";

		public Form1() 
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			this.txtWebAddress = new System.Windows.Forms.TextBox();
			this.txtWoWPath = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.btnLaunch = new System.Windows.Forms.Button();
			this.cbUpdate = new System.Windows.Forms.CheckBox();
			this.btnGetLua = new System.Windows.Forms.Button();
			this.lblLuaTarget = new System.Windows.Forms.Label();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			this.SuspendLayout();
			// 
			// txtWebAddress
			// 
			this.txtWebAddress.Location = new System.Drawing.Point(96, 8);
			this.txtWebAddress.Name = "txtWebAddress";
			this.txtWebAddress.Size = new System.Drawing.Size(240, 20);
			this.txtWebAddress.TabIndex = 0;
			this.txtWebAddress.Text = "";
			this.txtWebAddress.TextChanged += new System.EventHandler(this.txtWebAddress_TextChanged);
			// 
			// txtWoWPath
			// 
			this.txtWoWPath.Location = new System.Drawing.Point(96, 64);
			this.txtWoWPath.Name = "txtWoWPath";
			this.txtWoWPath.Size = new System.Drawing.Size(240, 20);
			this.txtWoWPath.TabIndex = 1;
			this.txtWoWPath.Text = "";
			this.txtWoWPath.TextChanged += new System.EventHandler(this.txtWoWPath_TextChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "Web Address:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 64);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "Wow.exe path:";
			// 
			// btnLaunch
			// 
			this.btnLaunch.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnLaunch.Location = new System.Drawing.Point(400, 64);
			this.btnLaunch.Name = "btnLaunch";
			this.btnLaunch.Size = new System.Drawing.Size(88, 48);
			this.btnLaunch.TabIndex = 4;
			this.btnLaunch.Text = "Launch WoW";
			this.btnLaunch.Click += new System.EventHandler(this.btnLaunch_Click);
			// 
			// cbUpdate
			// 
			this.cbUpdate.Enabled = false;
			this.cbUpdate.Location = new System.Drawing.Point(40, 96);
			this.cbUpdate.Name = "cbUpdate";
			this.cbUpdate.Size = new System.Drawing.Size(248, 16);
			this.cbUpdate.TabIndex = 5;
			this.cbUpdate.Text = "Check for updates after WoW launch";
			// 
			// btnGetLua
			// 
			this.btnGetLua.Location = new System.Drawing.Point(360, 8);
			this.btnGetLua.Name = "btnGetLua";
			this.btnGetLua.Size = new System.Drawing.Size(128, 24);
			this.btnGetLua.TabIndex = 6;
			this.btnGetLua.Text = "Get web update now";
			this.btnGetLua.Click += new System.EventHandler(this.btnGetLua_Click);
			// 
			// lblLuaTarget
			// 
			this.lblLuaTarget.AutoSize = true;
			this.lblLuaTarget.Location = new System.Drawing.Point(48, 40);
			this.lblLuaTarget.Name = "lblLuaTarget";
			this.lblLuaTarget.Size = new System.Drawing.Size(83, 16);
			this.lblLuaTarget.TabIndex = 7;
			this.lblLuaTarget.Text = "Will write to file:";
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(360, 64);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(24, 24);
			this.btnBrowse.TabIndex = 8;
			this.btnBrowse.Text = "...";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 120);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						   this.statusBarPanel1});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(498, 16);
			this.statusBar1.TabIndex = 9;
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanel1.Width = 482;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(498, 136);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.lblLuaTarget);
			this.Controls.Add(this.txtWoWPath);
			this.Controls.Add(this.txtWebAddress);
			this.Controls.Add(this.btnGetLua);
			this.Controls.Add(this.cbUpdate);
			this.Controls.Add(this.btnLaunch);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form1";
			this.Text = "NDKP Launcher";
			this.Load += new System.EventHandler(this.Form1_Load);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			this.ResumeLayout(false);

		}

		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			String AssemblyPath=this.GetType().Assembly.Location;
			// Assembly.Location is the full path of the running assembly, so the file goes in the
			// program's own folder.
			luaPath = Path.GetDirectoryName(AssemblyPath)+@"\Nurfed_DKPPlayers.lua";
			lblLuaTarget.Text = "Will write to file: "+luaPath;

			// If the stored value is not empty, assigning Text raises TextChanged, which writes
			// the same value straight back to the registry.
			txtWebAddress.Text = ReadFromRegistry(
				Registry.CurrentUser,RegKey,"WebAddress","");

			txtWoWPath.Text = ReadFromRegistry(
				Registry.CurrentUser,RegKey,"WoWPath","");

			statusBar1.Panels[0].Text = "Ready";
		}

		private void btnGetLua_Click(object sender, System.EventArgs e)
		{
			if(txtWebAddress.Text=="") { 
				MessageBox.Show("Must enter a web address to the <dkp_list.php> file on your" +
					" guild dkp web site","Missing web address",
					MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}

			// The full exception text is shown on failure. The existing file stays untouched if
			// the download threw before File.CreateText.
			try {
				DownloadLua(txtWebAddress.Text,luaPath);
				statusBar1.Panels[0].Text = "Finished downloading: "+luaPath;
			} catch(Exception ex) {
				statusBar1.Panels[0].Text = "Download failed.";
				MessageBox.Show(ex.ToString(),"Error downloading",
					MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

		private void DownloadLua(string webAddress,string destFile) {
			// The whole response is read into memory before the destination is opened, so a failed
			// read never truncates the existing file.
			WebClient client = new WebClient();
			Stream stream = client.OpenRead(webAddress);
			StreamReader reader = new StreamReader(stream);
			string html_string;
			try {
				html_string = reader.ReadToEnd();
			} finally {
				// Cleanup
				stream.Close();
				client.Dispose();
			}

			// Write the result to the target file
			if(html_string != null && html_string != "") {
				// CreateText creates the file or truncates an existing one before the write.
				StreamWriter sw = File.CreateText(destFile);
				try {
					sw.Write(html_string);
					sw.Flush();
				} finally {
					sw.Close();
				}
			} else 
				throw new Exception("Web download returned null string.");
		}

		/// <summary>
		/// Fires on every keystroke, so typing ten characters causes ten registry writes.
		/// </summary>
		private void txtWebAddress_TextChanged(object sender, System.EventArgs e) {
			WriteToRegistry(Registry.CurrentUser,RegKey,"WebAddress",txtWebAddress.Text);
		}

		private void txtWoWPath_TextChanged(object sender, System.EventArgs e) {
			WriteToRegistry(Registry.CurrentUser,RegKey,"WoWPath",txtWoWPath.Text);
		}


		private void WriteToRegistry(RegistryKey RegHive,string RegPath,string KeyName,
			string KeyValue) {

			// loc[0] holds the hive and loc[i+1] the key for segment i. A path with 3 segments
			// gives 4 slots, and the value is set on loc[3].
			string[] pathElements = RegPath.Split(new char[] {'\\'});
			RegistryKey[] loc = new RegistryKey[pathElements.Length+1];
			loc[0] = RegHive;
			for(int i=0;i<pathElements.Length;i++) {
				// Each key is opened writable so SetValue works on the last one. A missing segment
				// is created in its place.
				loc[i+1] = loc[i].OpenSubKey(pathElements[i],true);
				if(loc[i+1]==null)
					loc[i+1]=loc[i].CreateSubKey(pathElements[i]);
			}

			try {
				loc[pathElements.Length].SetValue(KeyName,KeyValue);
			} catch(NullReferenceException) {
				throw new Exception("Null Reference");
			} catch(UnauthorizedAccessException) {
				throw new Exception("Unauthorized Access");
			} finally {
				// The hive stays open; the subkeys opened above are closed.
				for(int i=1;i<loc.Length;i++)
					loc[i].Close();
			}
		}

		/// <summary>
		/// Returns DefaultValue when any segment is missing or the value itself is absent. The cast
		/// expects the stored value to be a string.
		/// </summary>
		private string ReadFromRegistry(RegistryKey RegHive,string RegPath,string KeyName,
				string DefaultValue) {

			string[] pathElements = RegPath.Split(new char[] {'\\'});
			string str = "";
			RegistryKey[] loc = new RegistryKey[pathElements.Length+1];
			loc[0] = RegHive;

			try {
				for(int i=0;i<pathElements.Length;i++) {
					loc[i+1] = loc[i].OpenSubKey(pathElements[i]);
					if(loc[i+1]==null)
						return DefaultValue;
					// The value is read only at the last segment, inside the try, so the finally
					// block still closes every key that was opened.
					if(i==pathElements.Length-1) {
						str = (String)loc[i+1].GetValue(KeyName,DefaultValue);
					}
				}
			} finally {
				// The hive stays open; the subkeys opened above are closed.
				for(int i=1;i<loc.Length && loc[i]!=null;i++)
					loc[i].Close();
			}
			return str;
		}

		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			this.openFileDialog1.CheckPathExists = true;
			this.openFileDialog1.CheckFileExists = true;
			this.openFileDialog1.Filter = "Desktop files (*.exe)|*.exe|All files (*.*)|*.*";
			this.openFileDialog1.FilterIndex = 0;
			this.openFileDialog1.RestoreDirectory = true;

			// Setting Text raises TextChanged, which saves the chosen path to the registry.
			if(openFileDialog1.ShowDialog() != DialogResult.Cancel)
				this.txtWoWPath.Text = openFileDialog1.FileName;
		}

		private void btnLaunch_Click(object sender, System.EventArgs e)
		{
			// An empty web address is not checked here. It makes the download throw, which leads
			// to the retry prompt below.
			if(txtWoWPath.Text=="") { 
				MessageBox.Show("Must enter path to wow.exe","Missing path",
					MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}

			FileInfo wowExePath = new FileInfo(txtWoWPath.Text);
			if(!wowExePath.Exists) {
				MessageBox.Show("Could not find wow.exe at the specified path","Missing path",
					MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}

			bool retryDownload = false; // wether we retry or not
			statusBar1.Panels[0].Text = "Downloading.. ";
			try {
				DownloadLua(txtWebAddress.Text,luaPath);
				statusBar1.Panels[0].Text = "Finished downloading: "+luaPath;
			} catch {
				statusBar1.Panels[0].Text = "Download failed.";
				DialogResult result = MessageBox.Show(
					"There was an error downloading the dkp list data. " +
					"Do you want to keep trying to download? (or just launch WoW...) ",
					"Error downloading",
					MessageBoxButtons.YesNo,MessageBoxIcon.Error);
				if(result==DialogResult.Yes) {
					retryDownload = true;
				} else { // Don't retry
					retryDownload = false;
					statusBar1.Panels[0].Text = "Launching WoW with old dkp data...";
				}
			}

			// Starts as true so that a first download that succeeded, or a declined retry, skips
			// the give-up message.
			bool DownloadSuccessful=true;
			if(retryDownload) { // Retry download, upto 5 times  
				// Up to five attempts run back to back with no delay, all on the UI thread, and
				// the loop stops at the first success.
				for(int i=0;i<5;i++) {
					try {
						statusBar1.Panels[0].Text = "Downloading attempt "+(i+1)+" of 5... ";
						DownloadLua(txtWebAddress.Text,luaPath);
						DownloadSuccessful = true;
						break;
					} catch {
						DownloadSuccessful = false;
						statusBar1.Panels[0].Text = "Downloading ("+(i+1)+" of 5).."+" failed.";
					}
				}
			}
			
			// This can only be false after all five retries have failed.
			if(!DownloadSuccessful) 
				statusBar1.Panels[0].Text = "Download failed 5 times. " +
					"Giving up. Launching WoW with old dkp data...";

			Process p = new Process();
			p.StartInfo.FileName = txtWoWPath.Text;
			p.Start();
			// Blocks the UI thread for 2000 ms, then ends the message loop so Main returns. The
			// started process is not waited on.
			Thread.Sleep(2000);
			Application.Exit();
		}
	}
}
