/*
 * Checks what a fresh form shows and what it keeps between runs: one test stores a web address in
 * the current user's registry before starting the form, the other types values into one form,
 * closes it, and expects a second form to show them.
 */
namespace GetDKP.Tests
{
	using System.Windows.Forms;
	using Microsoft.Win32;
	using Xunit;

	public class StartTests
	{
		[Fact]
		public void StartShowsSavedWebAddressTargetFileAndReady()
		{
			Driver.OnUiThread(() => {
				Registry.CurrentUser.CreateSubKey(@"Software\DorvoNex\GetDKP")
					.SetValue("WebAddress","http://127.0.0.1:1/saved.php");
				Form1 form = Driver.Start();

				Assert.Equal("http://127.0.0.1:1/saved.php",Driver.Find<TextBox>(form,"txtWebAddress").Text);
				Assert.Equal("Will write to file: "+Driver.ProgramFolder+@"\Nurfed_DKPPlayers.lua",
					Driver.Find<Label>(form,"lblLuaTarget").Text);
				Assert.Equal("Ready",Driver.Find<StatusBar>(form,"statusBar1").Panels[0].Text);
				form.Close();
			});
		}

		[Fact]
		public void WebAddressAndGamePathAreRemembered()
		{
			Driver.OnUiThread(() => {
				Form1 first = Driver.Start();
				Driver.Find<TextBox>(first,"txtWebAddress").Text = "http://127.0.0.1:1/kept.php";
				Driver.Find<TextBox>(first,"txtWoWPath").Text = "/games/kept/Wow.exe";
				// The second form can only show these values if closing the first one stored them.
				first.Close();

				Form1 second = Driver.Start();
				Assert.Equal("http://127.0.0.1:1/kept.php",Driver.Find<TextBox>(second,"txtWebAddress").Text);
				Assert.Equal("/games/kept/Wow.exe",Driver.Find<TextBox>(second,"txtWoWPath").Text);
				second.Close();
			});
		}
	}
}
