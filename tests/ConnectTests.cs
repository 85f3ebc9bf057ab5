using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SiriusWM5.Tests
{
	public class ConnectTests
	{
		/// <summary>
		/// Settings.sav lines in the order frmMain reads them: guest, user, password, channel
		/// index, three False boxes, CD quality, then Canada. So Connect(false, "listener",
		/// "secret", 1, false, false, true) writes False, listener, secret and 1, then five False
		/// lines.
		/// </summary>
		const string cstrSettings = "{0}\n{1}\n{2}\n{3}\nFalse\nFalse\nFalse\n{4}\n{5}";
		static System.Drawing.Image imgCaptcha;	// the captcha the last Connect showed

		/// <summary>
		/// Starts frmMain with these settings and Connects, answering the captcha with the
		/// server's code, or a wrong one.
		/// </summary>
		static frmMain Connect(bool bolGuest, string strUser, string strPass, int intChannel, bool bolCDQ, bool bolCanada, bool bolRightCode)
		{
			SiriusStub.SiriusServer server = Program.Server;
			frmMain f = Program.Start(string.Format(cstrSettings, bolGuest, strUser, strPass, intChannel, bolCDQ, bolCanada));
			// This is hooked before the click because the captcha form is modal: mnuConnect_Click
			// returns only after that form closes, and Idle is raised while it waits.
			Program.OnDialog<frmCaptcha>(delegate(frmCaptcha fc)
			{
				imgCaptcha = ((PictureBox)Program.Get(fc, "pbCaptcha")).Image;
				((TextBox)Program.Get(fc, "txtCaptcha")).Text = bolRightCode ? server.LastCaptcha : "WRONG";
				Program.Handle(fc, "mnuOK_Click");
			});
			Program.Handle(f, "mnuConnect_Click");
			return f;
		}

		static string Menu(frmMain f)
		{
			return ((MenuItem)Program.Get(f, "mnuConnect")).Text;
		}

		static string Status(frmMain f)
		{
			return ((Label)Program.Get(f, "lblPrep")).Text;
		}

		[Fact]
		public void ConnectLogsInAndPlaysThenSelectNeedsNoCaptcha()
		{
			Program.OnUI(delegate
			{
				frmMain f = Connect(false, "listener", "secret", 1, false, false, true);
				Assert.Equal("Select", Menu(f));
				// A disposed System.Drawing image throws ArgumentException on Width, so this
				// proves the captcha picture was disposed once it was answered.
				Assert.Throws<ArgumentException>(() => imgCaptcha.Width);
				Assert.Equal("http://127.0.0.1/live/fiftiesonfive?bitrate=low", Program.Call(f, "PrepareStream", "listener", "secret", "subscriber"));

				bool bolCaptcha = false;
				// This flags any captcha that the second Connect raises, since the logged-in
				// session should carry the channel change without one. It is unhooked by hand
				// below because it should never fire, and if left hooked it would answer a later
				// test's captcha.
				EventHandler ehCaptcha = Program.OnDialog<frmCaptcha>(delegate(frmCaptcha fc)
				{
					bolCaptcha = true;
					fc.Close();
				});
				Program.Set(f, "intChannel", 3);
				Program.Handle(f, "mnuConnect_Click");
				Application.Idle -= ehCaptcha;
				Assert.False(bolCaptcha);
				Assert.Equal("Select", Menu(f));
				Assert.Equal("http://127.0.0.1/live/seventiesonseven?bitrate=low", Program.Call(f, "PrepareStream", "listener", "secret", "subscriber"));
				f.Dispose();
			});
		}

		[Fact]
		public void AWrongCaptchaOrPasswordFails()
		{
			Program.OnUI(delegate
			{
				frmMain f = Connect(false, "listener", "secret", 0, false, false, false);
				Assert.Equal("Connection failed.", Status(f));
				Assert.Equal("Connect", Menu(f));
				f.Dispose();
				f = Connect(false, "listener", "wrong", 0, false, false, true);
				Assert.Equal("Connection failed.", Status(f));
				Assert.Equal("Connect", Menu(f));
				f.Dispose();
			});
		}

		[Fact]
		public void AGuestLogsInThroughTheGuestForm()
		{
			Program.OnUI(delegate
			{
				// This only succeeds if accounts.txt lists visitor with the guest type, because
				// the server matches the user and the type together.
				frmMain f = Connect(true, "visitor", "welcome", 0, false, false, true);
				Assert.Equal("Select", Menu(f));
				f.Dispose();
			});
		}

		[Fact]
		public void CDQualityFlashesOnlyWithoutACDQualityStream()
		{
			Program.OnUI(delegate
			{
				// listener's account lacks CD quality, so asking for it leaves the flash timer
				// running. audiophile's account has it, so the flash stops, the CD logo shows and
				// the stream is high.
				frmMain f = Connect(false, "listener", "secret", 0, true, false, true);
				Assert.Equal("Select", Menu(f));
				Assert.True(((Timer)Program.Get(f, "tmrFlash")).Enabled);
				f.Dispose();
				f = Connect(false, "audiophile", "hifi", 0, true, false, true);
				Assert.Equal("Select", Menu(f));
				Assert.False(((Timer)Program.Get(f, "tmrFlash")).Enabled);
				Assert.True(((PictureBox)Program.Get(f, "pbCDQ")).Visible);
				Assert.Equal("http://127.0.0.1/live/fortiesonfour?bitrate=high", Program.Call(f, "PrepareStream", "audiophile", "hifi", "subscriber"));
				f.Dispose();
			});
		}

		[Fact]
		public void CanadaConnectsThroughTheCanadianServerUntilSwitchedOff()
		{
			Program.OnUI(delegate
			{
				frmMain f = Connect(false, "listener", "secret", 2, false, true, true);
				Assert.Equal("Select", Menu(f));
				Assert.Equal("http://127.0.0.1/live/sixtiesonsix?bitrate=low", Program.Call(f, "PrepareStream", "listener", "secret", "subscriber"));

				// Unticks Canada and saves. The next Connect registers no captcha answer, so a
				// captcha there would wait with nothing to close it.
				Program.OnDialog<frmSettings>(delegate(frmSettings fs)
				{
					Program.Click((CheckBox)Program.Get(fs, "chkCanada"));
					Program.Handle(fs, "mnuSettings_Save_Click");
				});
				Program.Handle(f, "mnuFile_Settings_Click");
				Program.Handle(f, "mnuConnect_Click");
				Assert.Equal("Select", Menu(f));
				f.Dispose();
			});
		}

		[Fact]
		public void SongInfoShowsThePlayingChannelsTitleThenArtist()
		{
			Program.OnUI(delegate
			{
				// The now-playing line for channel number 6, which list index 2 plays; its fields
				// are number, artist and title.
				string[] arrLine = File.ReadAllLines(Program.AppPath("nowplaying.txt")).First(l => l.StartsWith("6|")).Split('|');
				frmMain f = Connect(false, "listener", "secret", 2, false, false, true);
				Program.Call(f, "GetChanInfo");
				Assert.Equal(arrLine[1], Program.Get(f, "strArtist"));
				Assert.Equal(arrLine[2], Program.Get(f, "strTitle"));

				// The test expects nowplaying.txt to hold no line for index 1's channel, so the
				// placeholders stay.
				Program.Set(f, "intChannelPlaying", 1);
				Program.Call(f, "GetChanInfo");
				Assert.Equal("Fetching Artist...", Program.Get(f, "strArtist"));
				Assert.Equal("Fetching Title...", Program.Get(f, "strTitle"));

				Program.Set(f, "intChannelPlaying", 2);
				Program.Handle(f, "tmrInfo_Tick");
				Assert.Equal(arrLine[2], Status(f));
				Program.Handle(f, "tmrInfo_Tick");
				Assert.Equal(arrLine[1], Status(f));
				f.Dispose();
			});
		}
	}
}
