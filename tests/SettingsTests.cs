/*
 * Checks the settings form's rules between its boxes and the round trip of saved settings through
 * Settings.sav. It clicks the boxes through Program.Click and reads private fields by reflection
 * on the UI thread.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SiriusWM5.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void TheBoxesFollowTheirRules()
		{
			Program.OnUI(delegate
			{
				frmSettings f = new frmSettings();
				CheckBox chkTCPMP = (CheckBox)Program.Get(f, "chkTCPMP");
				CheckBox chkMemCard = (CheckBox)Program.Get(f, "chkMemCard");
				CheckBox chkCDQ = (CheckBox)Program.Get(f, "chkCDQ");
				CheckBox chkCanada = (CheckBox)Program.Get(f, "chkCanada");
				Program.Click(chkTCPMP);
				Program.Click(chkMemCard);
				// Unticking TCPMP must clear and disable the memory-card box, and ticking TCPMP
				// again enables it.
				Program.Click(chkTCPMP);
				Assert.False(chkMemCard.Checked);
				Assert.False(chkMemCard.Enabled);
				Program.Click(chkTCPMP);
				Assert.True(chkMemCard.Enabled);
				Program.Click(chkCDQ);
				// Ticking Canada likewise clears and disables CD quality.
				Program.Click(chkCanada);
				Assert.False(chkCDQ.Checked);
				Assert.False(chkCDQ.Enabled);
				Program.Click(chkCanada);
				Assert.True(chkCDQ.Enabled);
				// Setting the property, and not only a click, applies the same rule.
				f.TCPMP = false;
				Assert.False(chkMemCard.Enabled);
				f.Dispose();
			});
		}

		[Fact]
		public void SavedSettingsAreWrittenAndReadBackByTheNextStart()
		{
			Program.OnUI(delegate
			{
				frmMain f = Program.Start(null);
				Program.OnDialog<frmSettings>(delegate(frmSettings fs)
				{
					Assert.False(fs.Canada);
					fs.UserName = "listener";
					fs.Password = "secret";
					Program.Click((CheckBox)Program.Get(fs, "chkTCPMP"));
					Program.Click((CheckBox)Program.Get(fs, "chkMemCard"));
					Program.Click((CheckBox)Program.Get(fs, "chkCanada"));
					Program.Handle(fs, "mnuSettings_Save_Click");
				});
				Program.Handle(f, "mnuFile_Settings_Click");
				Assert.True(((PictureBox)Program.Get(f, "pbCanada")).Visible);
				// Closing writes Settings.sav. The password line is checked not to hold secret as
				// typed, then masked so the rest compares exactly: guest, user, password, channel,
				// TCPMP, memory card, info, CD quality and Canada.
				f.Close();
				string[] arrSaved = File.ReadAllText(Program.AppPath("Settings.sav")).Split('\n');
				Assert.DoesNotContain("secret", arrSaved[2]);
				arrSaved[2] = "password";
				Assert.Equal("False\nlistener\npassword\n0\nTrue\nTrue\nFalse\nFalse\nTrue", string.Join("\n", arrSaved));

				// A second form reads the file back and gets secret again as the password.
				f = new frmMain();
				f.Show();
				Assert.Equal("listener", Program.Get(f, "strUser"));
				Assert.Equal("secret", Program.Get(f, "strPass"));
				Assert.True((bool)Program.Get(f, "bolMemCard"));
				Assert.True((bool)Program.Get(f, "bolCanada"));
				f.Dispose();
			});
		}
	}
}
