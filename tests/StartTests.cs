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
	}
}
