/*
 * Checks frmMain without a server. Load fills the channel list from Channels.txt and applies
 * Settings.sav, and selecting a channel shows a logo. A close waits for a running flash tick, and
 * cookies are kept by name.
 */
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SiriusWM5.Tests
{
	public class StartTests
	{
		[Fact]
		public void LoadFillsTheListAndReadsTheSettings()
		{
			Program.OnUI(delegate
			{
				frmMain f = Program.Start("False\nuser\npass\n2\nFalse\nFalse\nTrue\nFalse\nTrue");
				ListView lv = (ListView)Program.Get(f, "lvChannels");
				string[] arrLines = File.ReadAllLines(Program.AppPath("Channels.txt"));
				// Channels.txt holds four lines per channel, so 40 lines give 10 items.
				// ChannelInfo keeps those four lines as rows, with one column per channel.
				Assert.Equal(arrLines.Length / 4, lv.Items.Count);
				Assert.Equal("6 | 60s on 6", lv.Items[2].Text);
				string[,] arrInfo = (string[,])Program.Get(f, "ChannelInfo");
				Assert.Equal(new[] { "music", "pop", "sixtiesonsix", "6" }, new[] { arrInfo[0, 2], arrInfo[1, 2], arrInfo[2, 2], arrInfo[3, 2] });
				Assert.Equal("user", Program.Get(f, "strUser"));
				// The settings' channel index 2 and info flag True select item 2 and set bolInfo.
				// Canada True shows the Canada logo instead of the USA one.
				Assert.True(lv.Items[2].Selected);
				Assert.True((bool)Program.Get(f, "bolInfo"));
				Assert.True(((PictureBox)Program.Get(f, "pbCanada")).Visible);
				Assert.False(((PictureBox)Program.Get(f, "pbUSA")).Visible);
				Assert.True(((Label)Program.Get(f, "lblPrep")).Bottom <= f.ClientSize.Height);
				f.Dispose();
			});
		}

		[Fact]
		public void SelectingAChannelShowsItsLogoOrTheFallback()
		{
			Program.OnUI(delegate
			{
				frmMain f = Program.Start(null);
				ListView lv = (ListView)Program.Get(f, "lvChannels");
				ImageList il = (ImageList)Program.Get(f, "ilChannels");
				PictureBox pb = (PictureBox)Program.Get(f, "pbChannel");
				lv.Items[3].Focused = true;
				lv.Items[3].Selected = true;
				Assert.Equal(3, Program.Get(f, "intChannel"));
				Assert.NotNull(pb.Image);
				// With only one image left, item 5 has no logo of its own, yet the box still gets
				// a fallback picture.
				il.Images.Clear();
				il.Images.Add(new System.Drawing.Bitmap(4, 4));
				lv.Items[5].Focused = true;
				lv.Items[5].Selected = true;
				Assert.Equal(5, Program.Get(f, "intChannel"));
				Assert.NotNull(pb.Image);
				f.Dispose();
			});
		}

		[Fact]
		public void CloseWaitsForARunningTick()
		{
			Program.OnUI(delegate
			{
				frmMain f = Program.Start(null);
				// A tick in progress makes Close wait: the form stays open and nothing is saved
				// until the next tick finds the flag clear.
				Program.Set(f, "bolFlashBusy", true);
				Program.Handle(f, "mnuFile_Close_Click");
				Assert.False(f.IsDisposed);
				Assert.False(File.Exists(Program.AppPath("Settings.sav")));
				Program.Set(f, "bolFlashBusy", false);
				Program.Handle(f, "tmrFlash_Tick");
				Assert.True(f.IsDisposed);
				Assert.True(File.Exists(Program.AppPath("Settings.sav")));
			});
		}

		[Fact]
		public void ASetCookieForAHeldNameReplacesItsValue()
		{
			Program.OnUI(delegate
			{
				frmMain f = new frmMain();
				// A second value for JSESSIONID replaces the first in place, so the cookies keep
				// the order in which their names were first set.
				Program.Call(f, "UpdateCookie", "JSESSIONID", "one");
				Program.Call(f, "UpdateCookie", "site", "us");
				Program.Call(f, "UpdateCookie", "JSESSIONID", "two");
				Assert.Equal("JSESSIONID=two;site=us;", Program.Call(f, "GetCookies"));
				f.Dispose();
			});
		}
	}
}
