/*
 * Tests the list download button end to end: each test starts a form on its own UI thread through
 * Driver, types an address, clicks the button while Driver answers every dialog with OK, then
 * checks the dialog captions, the list file beside the program and the status bar. The error tests
 * share GetWebUpdate, which first writes "old list" into that file so an untouched file can be
 * told apart from a rewritten one.
 */
namespace GetDKP.Tests
{
	using System;
	using System.IO;
	using System.Windows.Forms;
	using Xunit;

	public class DownloadTests
	{
		[Fact]
		public void GetWebUpdateWritesTheServedListBesideTheProgram()
		{
			// Environment.TickCount makes the served list differ from run to run, so a file left
			// by an earlier run cannot pass the comparison.
			string list = "Nurfed_DKPPlayers = {\n\t[\"Test\"] = "+Environment.TickCount+",\n}\n";
			Driver.OnUiThread(() => {
				Form1 form = Driver.Start();
				Driver.Find<TextBox>(form,"txtWebAddress").Text = Driver.Serve(list);
				var captions = Driver.Click(form,"btnGetLua",f => f.DialogResult = DialogResult.OK);
				// An empty caption list means the download raised no dialog at all.
				Assert.Empty(captions);
				Assert.Equal(list,File.ReadAllText(Driver.LuaFile));
				Assert.Equal("Finished downloading: "+Driver.ProgramFolder+@"\Nurfed_DKPPlayers.lua",
					Driver.Find<StatusBar>(form,"statusBar1").Panels[0].Text);
				form.Close();
			});
		}

		// The error paths: each shows its dialog, and none touches the file already there.
		[Fact]
		public void EmptyAddressWarnsAndWritesNothing()
		{
			Assert.Equal(new[] {"Missing web address"},GetWebUpdate(""));
			Assert.Equal("old list",File.ReadAllText(Driver.LuaFile));
		}

		[Fact]
		public void FailedDownloadShowsTheError()
		{
			Assert.Equal(new[] {"Error downloading"},GetWebUpdate(Driver.Unserved()));
			Assert.Equal("old list",File.ReadAllText(Driver.LuaFile));
		}

		[Fact]
		public void EmptyResponseLeavesTheFileUntouched()
		{
			Assert.Equal(new[] {"Error downloading"},GetWebUpdate(Driver.Serve("")));
			Assert.Equal("old list",File.ReadAllText(Driver.LuaFile));
		}

		static string[] GetWebUpdate(string address)
		{
			File.WriteAllText(Driver.LuaFile,"old list");
			string[] captions = null;
			Driver.OnUiThread(() => {
				Form1 form = Driver.Start();
				Driver.Find<TextBox>(form,"txtWebAddress").Text = address;
				captions = Driver.Click(form,"btnGetLua",f => f.DialogResult = DialogResult.OK).ToArray();
				form.Close();
			});
			return captions;
		}
	}
}
