/*
 * Tests the browse and launch buttons. Launch writes "old list" into the list file, deletes the
 * sign file, sets the address and game path, clicks launch with one fixed answer for every dialog,
 * and returns the final status text. Each test then checks whether the list was replaced and
 * whether the sign file appeared.
 */
namespace GetDKP.Tests
{
	using System.IO;
	using System.Linq;
	using System.Windows.Forms;
	using Xunit;

	public class LaunchTests
	{
		static readonly string Game = Path.Combine(Driver.ProgramFolder,"Wow.exe");
		/// <summary>
		/// Its existence is read as proof that the program at Game was started; Launch deletes it
		/// first so only the current run can create it.
		/// </summary>
		static readonly string GameSign = Path.Combine(Driver.ProgramFolder,"wow.log");

		[Fact]
		public void BrowsePutsTheChosenFileIntoThePath()
		{
			Driver.OnUiThread(() => {
				Form1 form = Driver.Start();
				Driver.Find<TextBox>(form,"txtWoWPath").Text = "";
				Driver.Click(form,"btnBrowse",dialog => {
					Control[] controls = dialog.Controls.Cast<Control>().ToArray();
					// Picks the first editable combo box in the dialog, where the full path is
					// typed before Open is pressed.
					controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = Game;
					controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
				});
				Assert.Equal(Game,Driver.Find<TextBox>(form,"txtWoWPath").Text);
				form.Close();
			});
		}

		[Fact]
		public void LaunchDownloadsTheListAndStartsTheGame()
		{
			Launch(Driver.Serve("Nurfed_DKPPlayers = {}\n"),Game,DialogResult.OK);
			Assert.Equal("Nurfed_DKPPlayers = {}\n",File.ReadAllText(Driver.LuaFile));
			Assert.True(File.Exists(GameSign));
		}

		// The branches of Launch: a missing game starts nothing; a failed download starts the game
		// with the old list, whether or not the user chose to retry.
		[Theory]
		[InlineData("")]
		[InlineData("/nowhere/Wow.exe")]
		public void MissingGameWarnsAndStartsNothing(string path)
		{
			Launch(Driver.Unserved(),path,DialogResult.OK,"Missing path");
			Assert.False(File.Exists(GameSign));
		}

		[Theory]
		[InlineData(DialogResult.No,"Launching WoW with old dkp data...")]
		[InlineData(DialogResult.Yes,"Download failed 5 times. Giving up. Launching WoW with old dkp data...")]
		public void FailedDownloadStartsTheGameWithTheOldList(DialogResult answer,string status)
		{
			Assert.Equal(status,Launch(Driver.Unserved(),Game,answer,"Error downloading"));
			Assert.Equal("old list",File.ReadAllText(Driver.LuaFile));
			Assert.True(File.Exists(GameSign));
		}

		// Clicks "Launch WoW", checks the dialogs it showed and returns the status bar's last text.
		static string Launch(string address,string path,DialogResult answer,params string[] dialogs)
		{
			File.WriteAllText(Driver.LuaFile,"old list");
			File.Delete(GameSign);
			string status = null;
			Driver.OnUiThread(() => {
				Form1 form = Driver.Start();
				Driver.Find<TextBox>(form,"txtWebAddress").Text = address;
				Driver.Find<TextBox>(form,"txtWoWPath").Text = path;
				StatusBarPanel panel = Driver.Find<StatusBar>(form,"statusBar1").Panels[0];
				// Comparing the whole caption list also checks count and order, so an extra or
				// repeated dialog fails; with no dialogs named, params gives an empty array.
				Assert.Equal(dialogs,Driver.Click(form,"btnLaunch",f => f.DialogResult = answer));
				status = panel.Text;
				form.Close();
			});
			return status;
		}
	}
}
