/*
 * A Windows Mobile form that lists radio channels read from a text file, logs in to the radio
 * service over raw HTTP sockets, and hands the resulting stream address to an external media
 * player. Connecting runs through mnuConnect_Click, then PrepareStream, which chains
 * SiriusServerRequest calls while cookies accumulate in colCookies and a page token is carried
 * forward from each response in strSessionToken. Settings live in Settings.sav: frmMain_Load reads
 * it and SaveSettings writes it, and both keep the same line order. Two timers share the bolBusy,
 * bolFlashBusy and bolCloseApp flags so that a close requested during a timer tick is put off
 * until that tick has finished.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using FlowGroup.Crypto;

namespace SiriusWM5
{
	public partial class frmMain : System.Windows.Forms.Form
	{

			#region class ProcessInfo

			/// <summary>
			/// Sequential layout lets the native CreateProcess fill these four ints in order: the
			/// process and thread handles, then their ids.
			/// </summary>
			[StructLayout(LayoutKind.Sequential)]
			public class ProcessInfo
			{
				public int Process;
				public int Thread;
				public int ProcessID;
				public int ThreadID;
			}

			/// <summary>
			/// Imported from coredll, the Windows CE system library, because the stream address has
			/// to be passed to the player on its command line.
			/// </summary>
			[DllImport("coredll.Dll")]
			static extern int CreateProcess (string strImageName,
								string strCmdLine, IntPtr pProcessAttributes, IntPtr pThreadAttributes,
								int bInheritsHandle, int dwCreationFlags, IntPtr pEnvironment,
								IntPtr pCurrentDir, byte[] bArray, ProcessInfo oProc);
			#endregion

		#region Properties
			/// <summary>
			/// Host names used both for DNS lookups and for rewriting request URLs; the Canadian
			/// host replaces the default one when bolCanada is set.
			/// </summary>
			const string cstrSirius = "www.sirius.com";
			const string cstrSiriusCanada = "mp.siriuscanada.ca";
			const string cstrChan = "www.itsonsirius.net";
			const string cNewLine = "\r\n";
			string strcategory = string.Empty;
			string strgenre = string.Empty;
			string strchannel = string.Empty;
			/// <summary>
			/// Chooses the guest or the subscriber login form in PrepareStream.
			/// </summary>
			bool bolGuest = false;
			string strUser = string.Empty;
			string strPass = string.Empty;
			bool bolloggedin = false;
			/// <summary>
			/// While true, lvChannels_SelectedIndexChanged ignores selection changes, so intChannel
			/// keeps the value loaded from Settings.sav until loading ends.
			/// </summary>
			bool bolLoading = true;
			bool bolTCPMP= false;
			bool bolMemCard= false;
			bool bolInfo= false;
			bool bolCDQ= false;
			bool bolCanada= false;
			bool bolCDQSub= false;
			/// <summary>
			/// Flips on every tmrFlash tick and decides which of the two overlapping icons, pbSub
			/// or pbCDQ, is shown.
			/// </summary>
			bool bolSubToggle= false;
			bool bolFlashBusy= false;
			/// <summary>
			/// Holds DictionaryEntry name/value pairs in the order they were first seen; GetCookies
			/// turns them into the Cookie header.
			/// </summary>
			ArrayList colCookies = new ArrayList();
			string strSessionToken = string.Empty;
			int intChannel = 0;
			/// <summary>
			/// The channel that was last connected, kept apart from intChannel (the current
			/// selection) so that track info follows what is playing while the user browses.
			/// </summary>
			int intChannelPlaying= 0;
			string strArtist= string.Empty;
			string strTitle = string.Empty;
			/// <summary>
			/// A tick counter running from 0 to 5; GetChanInfo is called only at 0.
			/// </summary>
			int intInfoUpdate = 0;
			bool bolToggle = false;
			/// <summary>
			/// Re-entry guard for tmrInfo_Tick, which is needed because the socket loops call
			/// DoEvents and so a new tick can arrive while one is still running.
			/// </summary>
			bool bolBusy = false;
			/// <summary>
			/// Set when Close is asked for while a timer tick is running; the tick closes the form
			/// once it has finished.
			/// </summary>
			bool bolCloseApp = false;

			Socket sockSirServer;
			/// <summary>
			/// Resolved once and cached together with IPESirius; mnuFile_Settings_Click clears it
			/// so that the next request resolves it again.
			/// </summary>
			IPAddress[] arrSiriusServerIP;
			IPEndPoint IPESirius;

			Socket sockChanServer;
			IPAddress[] arrChanServerIP;
			IPEndPoint IPEChan;

			IPAddress[] arrAKAMAIServerIP;

			DictionaryEntry deCookie;
			/// <summary>
			/// A 4 by 500 table indexed by list position: row 0 is category, row 1 genre, row 2
			/// stream id, and row 3 the channel text used to find track info.
			/// </summary>
			string[,] ChannelInfo;
			#endregion

		#region Constructor
		public frmMain()
		{
			// Keeps the form hidden until frmMain_Load has filled the list and applied the layout.
			Visible = false;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#endregion

		#region Dispose

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code
		private System.Windows.Forms.MenuItem mnuConnect;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.Label lblPrep;
		private System.Windows.Forms.ListView lvChannels;
		private System.Windows.Forms.PictureBox pbChannel;
		private System.Windows.Forms.ImageList ilChannels;
		private System.Windows.Forms.MenuItem mnuFile_Close;
		private System.Windows.Forms.MenuItem mnuFile_Settings;
		private System.Windows.Forms.ColumnHeader colChannels;
		private System.Windows.Forms.Label lblVer;
		private System.Windows.Forms.Timer tmrInfo;
		private System.Windows.Forms.PictureBox pbCDQ;
		private System.Windows.Forms.PictureBox pbSub;
		private System.Windows.Forms.Timer tmrFlash;
		private System.Windows.Forms.PictureBox pbUSA;
		private System.Windows.Forms.PictureBox pbCanada;
		private System.Windows.Forms.MainMenu mnuMain;
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resource = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
			// Create MainMenu and MenuItems

			mnuMain = new System.Windows.Forms.MainMenu();
			mnuConnect = new System.Windows.Forms.MenuItem();
			mnuFile = new System.Windows.Forms.MenuItem();
			mnuFile_Close = new System.Windows.Forms.MenuItem();
			mnuFile_Settings = new System.Windows.Forms.MenuItem();
			lblPrep = new System.Windows.Forms.Label();
			lvChannels = new System.Windows.Forms.ListView();
			colChannels = new System.Windows.Forms.ColumnHeader();
			pbChannel = new System.Windows.Forms.PictureBox();
			ilChannels = new System.Windows.Forms.ImageList();
			lblVer = new System.Windows.Forms.Label();
			tmrInfo = new System.Windows.Forms.Timer();
			pbCDQ = new System.Windows.Forms.PictureBox();
			pbSub = new System.Windows.Forms.PictureBox();
			tmrFlash = new System.Windows.Forms.Timer();
			pbUSA = new System.Windows.Forms.PictureBox();
			pbCanada = new System.Windows.Forms.PictureBox();
			// 
			// Menu
			// 
			this.mnuMain.MenuItems.Add(this.mnuConnect);
			this.mnuMain.MenuItems.Add(this.mnuFile);
			// 
			// mnuConnect
			// 
			this.mnuConnect.Text = "Connect";
			this.mnuConnect.Click += new System.EventHandler(this.mnuConnect_Click);
			// 
			// mnuFile
			// 
			this.mnuFile.MenuItems.Add(this.mnuFile_Close);
			this.mnuFile.MenuItems.Add(this.mnuFile_Settings);
			this.mnuFile.Text = "&File";
			// 
			// mnuFile_Close
			// 
			this.mnuFile_Close.Text = "Close";
			this.mnuFile_Close.Click += new System.EventHandler(this.mnuFile_Close_Click);
			// 
			// mnuFile_Settings
			// 
			this.mnuFile_Settings.Text = "Settings";
			this.mnuFile_Settings.Click += new System.EventHandler(this.mnuFile_Settings_Click);
			// 
			// lblPrep
			// 
			this.lblPrep.Location = new System.Drawing.Point(5, 234);
			this.lblPrep.Size = new System.Drawing.Size(230, 24);
			this.lblPrep.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lvChannels
			// 
			this.lvChannels.Columns.Add(this.colChannels);
			this.lvChannels.Font = new System.Drawing.Font("Segoe Condensed", 9F, System.Drawing.FontStyle.Regular);
			this.lvChannels.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lvChannels.Location = new System.Drawing.Point(4, 85);
			this.lvChannels.Size = new System.Drawing.Size(232, 146);
			this.lvChannels.View = System.Windows.Forms.View.Details;
			this.lvChannels.SelectedIndexChanged += new System.EventHandler(this.lvChannels_SelectedIndexChanged);
			this.lvChannels.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvChannels_KeyDown);
			// 
			// colChannels
			// 
			this.colChannels.Text = "Channels";
			this.colChannels.Width = 220;
			// 
			// pbChannel
			// 
			this.pbChannel.Location = new System.Drawing.Point(4, 5);
			this.pbChannel.Size = new System.Drawing.Size(148, 74);
			this.pbChannel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// ilChannels
			// 
			this.ilChannels.ImageSize = new System.Drawing.Size(148, 54);
			this.ilChannels.Images.Clear();
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource1"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource2"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource3"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource4"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource5"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource6"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource7"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource8"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource9"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource10"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource11"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource12"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource13"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource14"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource15"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource16"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource17"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource18"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource19"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource20"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource21"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource22"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource23"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource24"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource25"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource26"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource27"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource28"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource29"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource30"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource31"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource32"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource33"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource34"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource35"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource36"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource37"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource38"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource39"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource40"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource41"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource42"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource43"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource44"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource45"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource46"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource47"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource48"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource49"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource50"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource51"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource52"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource53"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource54"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource55"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource56"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource57"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource58"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource59"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource60"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource61"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource62"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource63"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource64"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource65"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource66"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource67"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource68"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource69"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource70"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource71"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource72"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource73"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource74"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource75"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource76"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource77"))));
			this.ilChannels.Images.Add(((System.Drawing.Image)(resource.GetObject("resource78"))));
			// 
			// lblVer
			// 
			this.lblVer.Font = new System.Drawing.Font("Segoe Condensed", 8F, System.Drawing.FontStyle.Bold);
			this.lblVer.Location = new System.Drawing.Point(155, 33);
			this.lblVer.Size = new System.Drawing.Size(80, 18);
			this.lblVer.Text = "v 1.1.0.";
			// 
			// tmrInfo
			// 
			this.tmrInfo.Interval = 3000;
			this.tmrInfo.Tick += new System.EventHandler(this.tmrInfo_Tick);
			// 
			// pbCDQ
			// 
			this.pbCDQ.Image = ((System.Drawing.Image)(resource.GetObject("pbCDQ.Image")));
			this.pbCDQ.Location = new System.Drawing.Point(158, 54);
			this.pbCDQ.Size = new System.Drawing.Size(21, 21);
			this.pbCDQ.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbCDQ.Visible = false;
			// 
			// pbSub
			// 
			this.pbSub.Image = ((System.Drawing.Image)(resource.GetObject("pbSub.Image")));
			this.pbSub.Location = new System.Drawing.Point(158, 54);
			this.pbSub.Size = new System.Drawing.Size(21, 21);
			this.pbSub.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbSub.Visible = false;
			// 
			// tmrFlash
			// 
			this.tmrFlash.Interval = 1250;
			this.tmrFlash.Tick += new System.EventHandler(this.tmrFlash_Tick);
			// 
			// pbUSA
			// 
			this.pbUSA.Image = ((System.Drawing.Image)(resource.GetObject("pbUSA.Image")));
			this.pbUSA.Location = new System.Drawing.Point(195, 55);
			this.pbUSA.Size = new System.Drawing.Size(19, 19);
			this.pbUSA.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbUSA.Visible = false;
			// 
			// pbCanada
			// 
			this.pbCanada.Image = ((System.Drawing.Image)(resource.GetObject("pbCanada.Image")));
			this.pbCanada.Location = new System.Drawing.Point(195, 55);
			this.pbCanada.Size = new System.Drawing.Size(19, 19);
			this.pbCanada.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbCanada.Visible = false;
			// 
			// frmMain
			// 
			this.ClientSize = new System.Drawing.Size(240, 266);
			this.Controls.Add(this.pbChannel);
			this.Controls.Add(this.lblPrep);
			this.Controls.Add(this.lvChannels);
			this.Controls.Add(this.lblVer);
			this.Controls.Add(this.pbCDQ);
			this.Controls.Add(this.pbSub);
			this.Controls.Add(this.pbUSA);
			this.Controls.Add(this.pbCanada);
			this.Menu = this.mnuMain;
			this.Text = "Sirius WM5";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmMain_Paint);
			this.Resize += new System.EventHandler(this.frmMain_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
			this.Load += new System.EventHandler(this.frmMain_Load);
		}
		#endregion

		#region Entry Point
		static void Main()
		{
			Application.Run(new frmMain());
		}
		#endregion

		#region Sirius

		/// <summary>
		/// Joins every pair as name=value; with no separator space, so pairs a=1 and b=2 give
		/// "a=1;b=2;". An empty list gives an empty string.
		/// </summary>
		private string GetCookies()
		{
			string strCookies = string.Empty;
			for (int i = 0; i < colCookies.Count; i++)
			{
				deCookie = (DictionaryEntry)(colCookies[i]);
				strCookies = strCookies 
							+ deCookie.Key
							+ "="
							+ deCookie.Value
							+ ";";
			}

			return strCookies;
		}

		/// <summary>
		/// The name match is an ordinal, case-sensitive ==; a match is replaced in place so the
		/// order is kept, and otherwise the pair is appended.
		/// </summary>
		private void UpdateCookie(string strName, string strValue)
		{
			for (int i = 0; i < colCookies.Count; i++)
			{
				if ((string)((DictionaryEntry)(colCookies[i])).Key == strName)
				{
					colCookies[i] = new DictionaryEntry(strName, strValue);
					return;
				}
			}
			colCookies.Add(new DictionaryEntry(strName, strValue));
		}
		
		/// <summary>
		/// Fetches the home page and throws the response away, ignoring every error; this uses
		/// HttpWebRequest, so none of its cookies reach colCookies.
		/// </summary>
		private void PrepConnection()
		{
			// Get main Sirius Radio Page
			try
			{
				HttpWebRequest httpReq;
				httpReq = (HttpWebRequest)WebRequest.Create("http://www.sirius.com");
				httpReq.GetResponse().Close();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Sends one hand-built HTTP/1.1 GET over a new socket, reads until the server closes,
		/// stores any Set-Cookie values, and returns only the body. If a read waits longer than 10
		/// seconds with no data, it returns an empty string.
		/// </summary>
		private string SiriusServerRequest(string strURL)
		{
			string strRequest = string.Empty;	// Http Request To Be Sent
			string strResponse = string.Empty;	// Http Response Recieved

			sockSirServer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			#region Resolve Sirius IP and Connect To Server
			// Resolve Sirius IP Address
			if (bolCanada)
			{
				if (arrSiriusServerIP == null)
				{
					arrSiriusServerIP = Dns.Resolve(cstrSiriusCanada).AddressList;
					IPESirius = new IPEndPoint(arrSiriusServerIP[0], 80);
				}
			}
			else
			{
				if (arrSiriusServerIP == null)
				{
					arrSiriusServerIP = Dns.Resolve(cstrSirius).AddressList;
					IPESirius = new IPEndPoint(arrSiriusServerIP[0], 80);
				}
			}

			// Connect to Server
			sockSirServer.Connect(IPESirius);
			#endregion


			#region Client-Server Communications
			// Build Message String
			if (bolCanada)
			{
				// Maps the default path onto the Canadian one (a path under /sirius becomes
				// /sirius/ca), then removes the host so that only the path goes on the request
				// line.
				strURL = strURL.Replace("http://www.sirius.com/sirius","http://mp.siriuscanada.ca/sirius/ca");
				strURL = strURL.Replace("http://mp.siriuscanada.ca","");
				strRequest = "GET " + strURL + " HTTP/1.1" + cNewLine;
				strRequest += "Accept: image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, */*" + cNewLine;
				strRequest += "Accept-Language: en-us" + cNewLine;
				strRequest += "Accept-Encoding: gzip, deflate" + cNewLine;
				strRequest += "User-Agent: Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)" + cNewLine;
				strRequest += "Host: mp.siriuscanada.ca" + cNewLine;
				strRequest += "Connection: close" + cNewLine;
			}
			else
			{
				strURL = strURL.Replace("http://www.sirius.com","");
				strRequest = "GET " + strURL + " HTTP/1.1" + cNewLine;
				strRequest += "Accept: image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, */*" + cNewLine;
				strRequest += "Accept-Language: en-us" + cNewLine;
				strRequest += "Accept-Encoding: gzip, deflate" + cNewLine;
				strRequest += "User-Agent: Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)" + cNewLine;
				strRequest += "Host: www.sirius.com" + cNewLine;
				strRequest += "Connection: close" + cNewLine;
			}
			// Adds the header only if at least one cookie is held; GetCookies is called twice and
			// builds the same string each time.
			if (GetCookies().Length > 0)
			{
				strRequest += "Cookie:" + GetCookies() + cNewLine;
			}
			strRequest += cNewLine;

			// Send Request To Server
			sockSirServer.Send(System.Text.Encoding.UTF8.GetBytes(strRequest));

			// Connection: close makes the server end the response by closing the socket, which is
			// how this loop knows the page is complete.
			while (sockSirServer.Connected)
			{
				// Poll takes microseconds, so 10000000 is a 10 second wait. A timeout closes the
				// socket and throws away anything read so far.
				if (!sockSirServer.Poll(10000000, SelectMode.SelectRead))
				{
					sockSirServer.Close();
					return string.Empty;
				}
				else if (sockSirServer.Available < 1)
				{
					// Poll reports the socket readable with nothing available once the peer has
					// closed, so this is the normal end of the response.
					break;
				}
				else
				{
					int intRecieved = sockSirServer.Available;
					byte[] arrbytPage = new byte[intRecieved];
					sockSirServer.Receive(arrbytPage, 0, intRecieved, SocketFlags.None);
					// Each chunk is decoded separately with the device's default code page, and
					// chunks are joined as text.
					strResponse += System.Text.Encoding.Default.GetString(arrbytPage, 0, intRecieved);
					// Lets the UI repaint and timers run during the transfer; this is the reason
					// for the bolBusy guard and for disabling the controls in mnuConnect_Click.
					System.Windows.Forms.Application.DoEvents();
				}
			}
			#endregion


			#region Close Connection
			sockSirServer.Close();
			#endregion


			#region Cookie Handling
			int intPos = 0;
			// Adding 11, the length of "SET-COOKIE:", points just past the marker; a missing
			// marker gives -1 + 11 = 10, which is below 11 and ends the loop.
			int intCookiePos = strResponse.ToUpper().IndexOf("SET-COOKIE:", intPos) + 11;
			string strCookie = string.Empty;
			string[] strAllCookie;
			while (intCookiePos >= 11)
			{
				strCookie = string.Empty;
				if (intCookiePos >= 11)
				{
					// Takes the text from just after the colon up to the next ";", for example "
					// sid=abc". The name keeps its leading space, which later also separates
					// "Cookie:" from the first pair.
					strCookie = strResponse.Substring(intCookiePos, (strResponse.IndexOf(";", intCookiePos) - intCookiePos));
				}

				if (strCookie.Length > 0)
				{
					// Only the first two pieces of the split are used, as the name and the value.
					strAllCookie = strCookie.Split('=');
					if (strAllCookie.GetUpperBound(0) > 0)
					{
						if ((strAllCookie[1].Length > 0) 
							&& (strAllCookie[1].Substring(strAllCookie[1].Length - 1, 1) == ";")
							)
						{
							strAllCookie[1] = strAllCookie[1].Substring(0, strAllCookie[1].Length-1);
						}

						UpdateCookie(strAllCookie[0], strAllCookie[1]);
					}
				}
				intPos = strResponse.IndexOf(";", intCookiePos);
				System.Windows.Forms.Application.DoEvents();
				intCookiePos = strResponse.ToUpper().IndexOf("SET-COOKIE:", intPos) + 11;
			}
			#endregion


			#region Isolate Html
			// The headers end at the first blank line; adding 4 skips its CR LF CR LF. Without a
			// blank line the whole response is returned.
			int intHtmlPos = strResponse.IndexOf(cNewLine + cNewLine);
			if (intHtmlPos >= 0)
			{
				strResponse = strResponse.Substring(intHtmlPos + 4);
			}
			#endregion

			return strResponse;
		}

		/// <summary>
		/// Fetches the root page of the channel-info host with the same socket routine as
		/// SiriusServerRequest, but sends no cookies and does no cookie handling.
		/// </summary>
		private string ChanServerRequest()
		{
			string strRequest = string.Empty;	// Http Request To Be Sent
			string strResponse = string.Empty;	// Http Response Recieved

			#region Open Connection

			sockChanServer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			#endregion


			#region Resolve Sirius IP and Connect To Server

			// Resolve Sirius IP Address
			if (arrChanServerIP == null)
			{
				// Resolved only on the first call; IPEChan is reused after that.
				arrChanServerIP = Dns.Resolve(cstrChan).AddressList;
				IPEChan = new IPEndPoint(arrChanServerIP[0], 80);
			}

			// Connect to Server
			sockChanServer.Connect(IPEChan);
			#endregion


			#region Client-Server Communications

			// Build Message String
			strRequest = "GET / HTTP/1.1" + cNewLine;
			strRequest += "Accept: image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, */*" + cNewLine;
			strRequest += "Accept-Language: en-us" + cNewLine;
			strRequest += "Accept-Encoding: gzip, deflate" + cNewLine;
			strRequest += "User-Agent: Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)" + cNewLine;
			strRequest += "Host: www.itsonsirius.net" + cNewLine;
			strRequest += "Connection: close" + cNewLine + cNewLine;

			// Send Request To Server
			sockChanServer.Send(System.Text.Encoding.UTF8.GetBytes(strRequest));

			while (sockChanServer.Connected)
			{
				if (!sockChanServer.Poll(10000000, SelectMode.SelectRead))
				{
					sockChanServer.Close();
					return string.Empty;
				}
				else if (sockChanServer.Available < 1)
				{
					break;
				}
				else
				{
					int intRecieved = sockChanServer.Available;
					byte[] arrbytPage = new byte[intRecieved];
					sockChanServer.Receive(arrbytPage, 0, intRecieved, SocketFlags.None);
					strResponse += System.Text.Encoding.Default.GetString(arrbytPage, 0, intRecieved);
					System.Windows.Forms.Application.DoEvents();
				}
			}
			#endregion


			#region Close Connection
			sockChanServer.Close();
			#endregion


			#region Isolate Html
			int intHtmlPos = strResponse.IndexOf(cNewLine + cNewLine);
			if (intHtmlPos >= 0)
			{
				strResponse = strResponse.Substring(intHtmlPos + 4);
			}
			#endregion

			return strResponse;
		}

		/// <summary>
		/// Hashes the ASCII bytes of s with MD5 and writes them as 32 lowercase hex digits, two per
		/// byte; for example, byte 0x0A becomes "0a".
		/// </summary>
		private string MDCryptoString(string s)
		{
			String msg = string.Empty;
			MD5 md5 = MD5CryptoServiceProvider.Create();
			byte[] hash;
			ASCIIEncoding encoder = new ASCIIEncoding();

			byte[] combined = encoder.GetBytes(s);
			hash = md5.ComputeHash(combined);

			foreach(byte b in hash)
			{
				msg += b.ToString("x2");
			}
			return msg;
		}

		/// <summary>
		/// Returns a playable stream URL, or an empty string on any failure, which also sets
		/// bolloggedin to false. A login, including the captcha step, happens only when there is no
		/// session; then the bitrate is chosen and the stream is requested, and every response
		/// carries the next token.
		/// </summary>
		private string PrepareStream(string strlogin, string strpass, string strmode)
		{
			string strResp = string.Empty;
			string strFullURL = string.Empty;
			int intPos = 0;
			try
			{

				#region Preliminary Login
				// A missing token means the session can't be reused, even if bolloggedin is still
				// true.
				if (!(bolloggedin) || (strSessionToken.Length < 1))	//preliminary login request
				{
					strResp	= SiriusServerRequest("http://www.sirius.com/sirius/servlet/MediaPlayer?stream=undefined&");
					// 41 is the length of the marker, so a missing marker gives 40 and is caught
					// by the check below.
					intPos = strResp.IndexOf("<input type=\"hidden\" name=\"token\" value=\"") + 41;
                    if (intPos < 41)
                    {
                        bolloggedin = false;
                        return string.Empty;
                    }
					// The value runs from just after the marker up to the next double quote.
					string token = strResp.Substring(intPos, (strResp.IndexOf("\"", intPos) - intPos));

					intPos = strResp.IndexOf("<input type=\"hidden\" name=\"captchaID\" value=\"") + 45;
					string captchaID = strResp.Substring(intPos, (strResp.IndexOf("\"", intPos) - intPos));

					// 28 is the length of the image path prefix; the rest of the src attribute is
					// joined onto the host for the chosen region.
					intPos = strResp.IndexOf("<img src=\"/mp/captcha/image/") + 28;
					string imghttpurl;
					if (bolCanada)
					{
						imghttpurl = "http://mp.siriuscanada.ca/mp/captcha/image/" + strResp.Substring(intPos, (strResp.IndexOf("\"", intPos) - intPos));
					}
					else
					{
						imghttpurl = "http://www.sirius.com/mp/captcha/image/" + strResp.Substring(intPos, (strResp.IndexOf("\"", intPos) - intPos));
					}

					#region Image Time
					Status("Get Validation Image... ");

					// The image is written to captcha.jpg in the application folder before the
					// modal dialog opens; the text the dialog returns is sent as captcha_response.
					string imgpath = GetAppPath() + "captcha.jpg";

					WebRequest webRequest = WebRequest.Create(imghttpurl);
					WebResponse webResponse = webRequest.GetResponse();
					Stream readStream = webResponse.GetResponseStream();
					int readSize = 1024;
					byte[] buffer = new byte[readSize];

					FileStream outFile = File.Create(imgpath);

					int bytes = readStream.Read(buffer, 0, readSize);
					while (bytes > 0)
					{
						outFile.Write(buffer, 0, bytes);
						bytes = readStream.Read(buffer, 0, readSize);
					}

					outFile.Close();
					readStream.Close();

					frmCaptcha f = new frmCaptcha();
					f.ShowDialog();
					string captcharesp = f.CaptchaResp;
					f.Dispose();
					this.Refresh();
					#endregion

					// The guest form sends the hash as encryptedPassword with a fixed type; the
					// subscriber form sends it as password, uses strmode as both type and
					// loginForm, and adds playerType.
					if (strmode == "guest")
					{
						strFullURL = "http://www.sirius.com/sirius/servlet/MediaPlayerLogin/guest?";
						strFullURL = strFullURL + "activity=login";
						strFullURL = strFullURL + "&type=guest";
						strFullURL = strFullURL + "&encryptedPassword=" + MDCryptoString(strpass);
						strFullURL = strFullURL + "&loginForm=guest";
						strFullURL = strFullURL + "&stream=undefined";
						strFullURL = strFullURL + "&token=" + token;
						strFullURL = strFullURL + "&username=" + strlogin;
						strFullURL = strFullURL + "&captchaID=" + captchaID;
						strFullURL = strFullURL + "&captcha_response=" + captcharesp;
						strFullURL = strFullURL + "&rememberMe=";					
					}
					else
					{
						strFullURL = "http://www.sirius.com/sirius/servlet/MediaPlayerLogin/subscriber?";
						strFullURL = strFullURL + "activity=login";
						strFullURL = strFullURL + "&type=" + strmode;
						strFullURL = strFullURL + "&password=" + MDCryptoString(strpass);
						strFullURL = strFullURL + "&loginForm=" + strmode;
						strFullURL = strFullURL + "&stream=undefined";
						strFullURL = strFullURL + "&token=" + token;
						strFullURL = strFullURL + "&playerType=full";
						strFullURL = strFullURL + "&username=" + strlogin;
						strFullURL = strFullURL + "&captchaID=" + captchaID;
						strFullURL = strFullURL + "&captcha_response=" + captcharesp;
						strFullURL = strFullURL + "&rememberMe=";
					}

					Status("Logging In...");
					strResp = SiriusServerRequest(strFullURL);
					// A successful login answers with a script redirect; 19 is the length of
					// "window.location = \"", so an offset below 19 means no redirect was found
					// and the login failed.
					intPos = strResp.IndexOf("window.location = \"") + 19;
					if (intPos < 19)
					{
						bolloggedin = false;
						return string.Empty;
					}
					strResp = strResp.Substring(intPos, (strResp.IndexOf("\"", intPos) - intPos));

					string myURL = "http://www.sirius.com" + strResp;
					strResp = SiriusServerRequest(myURL);
					// The token is the text between "var token = \"" (13 characters) and the next
					// quote; the same extraction is repeated after every later request.
					intPos = strResp.IndexOf("var token = \"") + 13;
					strSessionToken = strResp.Substring(intPos);
					strSessionToken = strSessionToken.Substring(0, strSessionToken.IndexOf("\""));
					bolloggedin = true;

					// The presence of this bitrate link is what marks the account as able to get
					// the high bitrate.
					if (strResp.IndexOf("<td><a href=\"/sirius/servlet/MediaPlayer?activity=selectBitrate&bitrate") != -1)
					{
						bolCDQSub = true;
					}

				}
				#endregion

				#region Set Bitrate
				// The high bitrate is requested only when the user asked for it and the account
				// offers it; otherwise the low bitrate is requested.
				if ((bolCDQ) && (bolCDQSub))
				{
					strResp = SiriusServerRequest("http://www.sirius.com/sirius/servlet/MediaPlayer?activity=selectBitrate&bitrate=high&stream=undefined&genre=&category=&token=" + strSessionToken);
					intPos = strResp.IndexOf("var token = \"") + 13;
					strSessionToken = strResp.Substring(intPos);
					strSessionToken = strSessionToken.Substring(0, strSessionToken.IndexOf("\""));
				}
				else
				{
					strResp = SiriusServerRequest("http://www.sirius.com/sirius/servlet/MediaPlayer?activity=selectBitrate&bitrate=low&stream=undefined&genre=&category=&token=" + strSessionToken);
					intPos = strResp.IndexOf("var token = \"") + 13;
					strSessionToken = strResp.Substring(intPos);
					strSessionToken = strSessionToken.Substring(0, strSessionToken.IndexOf("\""));
				}
				#endregion

				#region Request Stream Info
				strResp = SiriusServerRequest("http://www.sirius.com/sirius/servlet/MediaPlayer?activity=selectStream&stream=" + strchannel + "&genre=" + strgenre + "&category=" + strcategory + "&token=" + strSessionToken);

				#endregion

				#region Isolate Part of Returned HTML
				intPos = 13 + strResp.IndexOf("var token = \"");
				strSessionToken = strResp.Substring(intPos);
				strSessionToken = strSessionToken.Substring(0, strSessionToken.IndexOf("\""));
				// 30 is the length of the FileName PARAM marker; if it is missing, the method
				// returns an empty string, which mnuConnect_Click treats as a failed connection.
				intPos = 30 + strResp.IndexOf("<PARAM name=\"FileName\" value=\"");

				if (intPos < 30)
				{
					return string.Empty;
				}
				if (bolCanada)
				{
					strResp = "http://mp.siriuscanada.ca" + strResp.Substring(intPos, (strResp.IndexOf("\"", intPos) - intPos));
				}
				else
				{
					strResp = "http://www.sirius.com" + strResp.Substring(intPos, (strResp.IndexOf("\"", intPos) - intPos));
				}
				#endregion

				#region Get Stream URL From Returned Xml
				strResp = SiriusServerRequest(strResp);
				// The returned XML is cut from the first "http" to just before the closing "\"/>".
				strResp = strResp.Substring(strResp.IndexOf("http"));
				strResp = strResp.Substring(0, strResp.IndexOf("\"/>"));
				string domain = strResp.Substring(7, strResp.IndexOf(".net/") - 3);

				//hack: TCPMP doesn't like Akamai's URL.
				arrAKAMAIServerIP = null;
				arrAKAMAIServerIP = Dns.Resolve(domain).AddressList;
				strResp = strResp.Replace(domain, arrAKAMAIServerIP[0].ToString());
				// Three query parameters are removed from the address before it is passed to the
				// player.
				strResp = strResp.Replace("&campaign=null","");
				strResp = strResp.Replace("&partner=sirius_online_player","");
				strResp = strResp.Replace("&login_type=subscriber","");
				#endregion
			}
			catch
			{
				bolloggedin = false;
				return string.Empty;
			}

			return strResp;
		}

		/// <summary>
		/// Each call puts the item and its ChannelInfo column at the same index, Items.Count - 1; a
		/// 501st channel would be past the end of the array.
		/// </summary>
		void AddChan(string strTitle, string strCategory, string strGenre, string strStreamID)
		{
			ListViewItem lviFileItem = new ListViewItem(strTitle);

			lvChannels.Items.Add(lviFileItem);			
			ChannelInfo[0, (lvChannels.Items.Count - 1)] = strCategory;
			ChannelInfo[1, (lvChannels.Items.Count - 1)] = strGenre;
			ChannelInfo[2, (lvChannels.Items.Count - 1)] = strStreamID;
			// Keeps the text before the "|", trimmed; for "Hits 1 | Pop", "|" is at 7, so
			// Substring(0, 6) gives "Hits 1".
			ChannelInfo[3,  (lvChannels.Items.Count - 1)] = strTitle.Substring(0,strTitle.IndexOf("|") - 1).Trim();
		}

		/// <summary>
		/// Returns the folder of the first module of the running assembly with a separator at the
		/// end, for example \Program Files\App\, so callers can append file names directly.
		/// </summary>
		string GetAppPath()
		{
			Module[] m = Assembly.GetExecutingAssembly().GetModules();
			string strFinal = Path.GetDirectoryName(m[0].FullyQualifiedName);
			if (strFinal != "" && strFinal[strFinal.Length-1] != Path.DirectorySeparatorChar)
				strFinal += Path.DirectorySeparatorChar;
			return strFinal;
		}

		/// <summary>
		/// Refresh repaints the label at once, because the calls that follow block the UI thread.
		/// </summary>
		void Status(string strStatus)
		{
			lblPrep.Text = strStatus;
			lblPrep.Refresh();
		}
		#endregion

		#region Form Events
		/// <summary>
		/// Loads the channel list and the settings, picks the region icon, then lays out and shows
		/// the form; bolLoading is cleared only after everything is loaded.
		/// </summary>
		private void frmMain_Load(object sender, System.EventArgs e)
		{
			// Initialize Channels Array
			ChannelInfo = new string[4, 500];


			string strCat;
			string strGen;
			string strChan;
			string strName;

			// Obtain Version Number from Executing Assembly
			try
			{
				Assembly asm = Assembly.GetExecutingAssembly();
				lblVer.Text = "v " + asm.GetName().Version.ToString();
			}
			catch
			{
				// version number has been set in label already
			}

			// Read Channel Listings From File
			if (!File.Exists(GetAppPath() + "Channels.txt"))
			{
				// Without the file the list stays empty and loading carries on.
				MessageBox.Show("The Channel List is Missing!");
			}
			else
			{
				StreamReader streamReader;
				streamReader = File.OpenText(GetAppPath() + "Channels.txt");
				try 
				{
					// Channels.txt holds four lines per channel: name, category, genre and stream
					// id. An empty name line ends the loop, and at end of file ReadLine returns
					// null, so the Length call throws and the catch ends the loop.
					while (true) 
					{ 
						strName = streamReader.ReadLine();
						strCat = streamReader.ReadLine();
						strGen = streamReader.ReadLine();
						strChan = streamReader.ReadLine();
						if (strName.Length > 0)
						{
							this.AddChan(strName, strCat, strGen, strChan);							
						}
						else
						{
							break;
						}
					}
				}
				catch
				{
				}		
                streamReader.Close();
			}

			// Load Settings File If It Exists
			if (File.Exists(GetAppPath() + "Settings.sav"))
			{
				try
				{
					StreamReader streamReader = new StreamReader(GetAppPath() + "Settings.sav");
					// Settings.sav is read in the order SaveSettings writes it: guest flag, user
					// name, protected password, then the remaining values.
					bolGuest = Boolean.Parse(streamReader.ReadLine());
					strUser = streamReader.ReadLine();
					strPass = streamReader.ReadLine();
					try
					{
						// The password is kept protected for this user; a file from before holds it plain.
						strPass = Encoding.UTF8.GetString(System.Security.Cryptography.ProtectedData.Unprotect(Convert.FromBase64String(strPass), null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
					}
					catch
					{
					}
					try
					{
						// These values are parsed one by one; a line that is missing or can't be
						// parsed stops the rest, and the values before it are kept.
						intChannel = int.Parse(streamReader.ReadLine());
						bolTCPMP = Boolean.Parse(streamReader.ReadLine());
						bolMemCard = Boolean.Parse(streamReader.ReadLine());
						bolInfo = Boolean.Parse(streamReader.ReadLine());
						bolCDQ = Boolean.Parse(streamReader.ReadLine());
						bolCanada = Boolean.Parse(streamReader.ReadLine());
					}
					catch
					{
					}
					streamReader.Close();
				}
				catch
				{
				}
			}

			if (bolCanada)
			{
				pbUSA.Visible = false;
				pbCanada.Visible = true;
			}
			else
			{
				pbCanada.Visible = false;
				pbUSA.Visible = true;
			}

			// Cleared before frmMain_Resize so that selecting the saved channel there counts as a
			// real selection.
			bolLoading = false;
			frmMain_Resize(this, null);
			Visible = true;
			lvChannels.Focus();
		}

		/// <summary>
		/// Stops both timers, locks the list and the menu, asks PrepareStream for a stream URL for
		/// the selected channel, and starts a player if a URL came back. A failure clears the
		/// session so the next attempt logs in from the start.
		/// </summary>
		private void mnuConnect_Click(object sender, System.EventArgs e)
		{
			string strResponse = string.Empty;	// Http Response Recieved

			tmrInfo.Enabled = false;
			pbCDQ.Visible = false;
			pbSub.Visible = false;
			tmrFlash.Enabled = false;
			Refresh();

			// Disabled because the socket loops call DoEvents; otherwise a second Enter or menu
			// click could start another connect in the middle of this one.
			lvChannels.Enabled = false;
			mnuConnect.Enabled = false;

			Status("Requesting Stream... ");
			strcategory = ChannelInfo[0, intChannel];
			strgenre = ChannelInfo[1, intChannel];
			strchannel = ChannelInfo[2, intChannel];
			// Recorded before the request so that GetChanInfo looks up this channel even if the
			// selection changes later.
			intChannelPlaying = intChannel;
			if (!bolloggedin)
			{
				this.PrepConnection();
			}
			strResponse = this.PrepareStream(strUser, strPass, (bolGuest == true) ? "guest" : "subscriber");
			// Without the alternative-player setting, wmplayer.exe is run with "/url" and the
			// address. With it, the player is run from the device or from the storage card,
			// depending on bolMemCard.
			if ((strResponse.Length >= 1) && (bolloggedin) && (!bolTCPMP))
			{
				ProcessInfo oProc = new ProcessInfo();
				CreateProcess("wmplayer.exe", "/url " + strResponse, IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, new byte[128], oProc);
			}
			else if ((strResponse.Length >= 1) && (bolloggedin) && (bolTCPMP) && (!bolMemCard))
			{
				ProcessInfo oProc = new ProcessInfo();
				CreateProcess(@"\Program Files\TCPMP\player.exe", strResponse, IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, new byte[128], oProc);
			}
			else if ((strResponse.Length >= 1) && (bolloggedin) && (bolTCPMP) && (bolMemCard))
			{
				ProcessInfo oProc = new ProcessInfo();
				CreateProcess(@"\Storage Card\Program Files\TCPMP\player.exe", strResponse, IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, new byte[128], oProc);
			}

			lvChannels.Enabled = true;
			mnuConnect.Enabled = true;
			if (strResponse.Length == 0)
			{
				// Cookies and the token are both thrown away, so PrepareStream will run the full
				// login, with its captcha, on the next connect.
				bolloggedin = false;
				colCookies.Clear();
				strSessionToken = string.Empty;
				Status("Connection failed.");
				mnuConnect.Text = "Connect";
			}
			else
			{
				Status(string.Empty);
				mnuConnect.Text = "Select";
				pbCDQ.Visible = bolCDQ;
				// The flashing icon appears only when the high bitrate was asked for but the
				// account did not offer it.
				if (!(bolCDQSub) && (bolCDQ))
				{
					tmrFlash.Enabled = true;
				}
				tmrInfo.Enabled = bolInfo;
				lvChannels.Focus();
			}
		}

		void lvChannels_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if ((e.KeyCode == Keys.Enter))
			{
				mnuConnect_Click(this, null);
			}
		}

		/// <summary>
		/// The image list holds 79 images; a channel at index 79 or higher gets the last image
		/// through the catch.
		/// </summary>
		private void lvChannels_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (!(bolLoading))
			{
				intChannel = lvChannels.FocusedItem.Index;
				try
				{
					pbChannel.Image = ilChannels.Images[intChannel];
				}
				catch
				{
					pbChannel.Image = ilChannels.Images[ilChannels.Images.Count - 1];
				}
				try
				{
					lvChannels.EnsureVisible(intChannel); 
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Fits the controls to the client area. With 240 by 266: the list width is 240 - 2*4 =
		/// 232, intTemp is 266/2 - 24 + 5/2 = 111, the picture height is 86 and the list height is
		/// 136, the list top is 4 + 86 + 4 = 94, and the label top is 266 - 24 - 1 = 241.
		/// </summary>
		private void frmMain_Resize(object sender, System.EventArgs e)
		{
			int intTemp = 0;
			int intTempWidth = 0;

			intTemp = ClientSize.Height;
			intTempWidth = ClientSize.Width;

			lvChannels.Width = intTempWidth - lvChannels.Left*2;
			lblPrep.Width = intTempWidth - lblPrep.Left*2;

			intTemp = intTemp / 2 - lblPrep.Height + lblPrep.Left/2;
			pbChannel.Height = intTemp - 25;
			lvChannels.Height = intTemp + 25;

			pbChannel.Top = pbChannel.Left;
			lvChannels.Top = pbChannel.Top + pbChannel.Height + pbChannel.Left;
			lblPrep.Top = ClientSize.Height - lblPrep.Height - 1;

			try
			{
				lvChannels.Items[intChannel].Focused = true;
				lvChannels.Items[intChannel].Selected = true;

				// Scrolls one row past the selection when there is one, so the next channel stays
				// in view; an out-of-range intChannel is ignored by the catch.
				if ((intChannel + 1) <= (lvChannels.Items.Count - 1))
				{
					lvChannels.EnsureVisible(intChannel + 1); 
				}
				else
				{
					lvChannels.EnsureVisible(intChannel); 
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Every repaint gives the list the focus again and scrolls back to the selected channel.
		/// </summary>
		private void frmMain_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			lvChannels.Focus();
			lvChannels.EnsureVisible(intChannel);
		}


		private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			SaveSettings();
		}

		private void mnuFile_Close_Click(object sender, System.EventArgs e)
		{
			// A timer tick is still running, so closing is left to that tick, which calls this
			// method again once its busy flag has been cleared.
			if (bolBusy || bolFlashBusy)
			{
				mnuFile.Text = "Closing";
				mnuConnect.Enabled = false;
				mnuFile.Enabled = false;
				bolCloseApp = true;
			}
			else
			{
				Close();
			}
		}

		private void mnuFile_Settings_Click(object sender, System.EventArgs e)
		{
			frmSettings f = new frmSettings();
			f.Guest = bolGuest;
			f.UserName = strUser;
			f.Password = strPass;
			f.TCPMP = bolTCPMP;
			f.MemCard = bolMemCard;
			f.Info = bolInfo;
			f.CDQ = bolCDQ;
			f.Canada = bolCanada;
			f.ShowDialog();
			bolGuest = f.Guest;
			strUser = f.UserName;
			strPass = f.Password;
			bolTCPMP = f.TCPMP;
			bolMemCard = f.MemCard;
			bolInfo = f.Info;
			bolCDQ = f.CDQ;
			bolCanada = f.Canada;
			arrSiriusServerIP = null;	// resolved again, as the server may have changed
			f.Dispose();
			SaveSettings();
			if (bolCanada)
			{
				pbUSA.Visible = false;
				pbCanada.Visible = true;
			}
			else
			{
				pbCanada.Visible = false;
				pbUSA.Visible = true;
			}
			Refresh();
		}

		/// <summary>
		/// Writes one value per line in the order frmMain_Load reads them, with no newline after
		/// the last one. The password is protected for the current user and stored as Base64. Any
		/// error is ignored.
		/// </summary>
		void SaveSettings()
		{
			try
			{
				StreamWriter myFile;
				myFile = new StreamWriter(GetAppPath() + "Settings.sav");
				StringBuilder write = new StringBuilder();
				write.Append(bolGuest+"\n");
				write.Append(strUser +"\n");
				write.Append(Convert.ToBase64String(System.Security.Cryptography.ProtectedData.Protect(Encoding.UTF8.GetBytes(strPass ?? string.Empty), null, System.Security.Cryptography.DataProtectionScope.CurrentUser)) +"\n");
				write.Append(intChannel +"\n");
				write.Append(bolTCPMP +"\n");
				write.Append(bolMemCard +"\n");
				write.Append(bolInfo +"\n");
				write.Append(bolCDQ +"\n");
				write.Append(bolCanada);
				myFile.Write(write.ToString());
				myFile.Close();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Reads the element whose id is "artist" or "song" followed by the playing channel's text.
		/// For channel "20", the artist prefix "id='artist20'&gt;" is 14 characters; Substring(14,
		/// i), where i is the index of "&lt;/div&gt;", overshoots by 14, so the last 14 characters
		/// are cut off, leaving only the text between the prefix and "&lt;/div&gt;".
		/// </summary>
		void GetChanInfo()
		{
			try
			{

				string strResp;

				strResp = ChanServerRequest();
				strArtist = strResp.Substring(strResp.IndexOf("id='artist" + ChannelInfo[3,intChannelPlaying] + "'>"));
				strArtist = strArtist.Substring(12 + ChannelInfo[3,intChannelPlaying].Length, strArtist.IndexOf("</div>"));
				strArtist = strArtist.Substring(0, strArtist.Length - (12 + ChannelInfo[3,intChannelPlaying].Length)).Trim();		 

				strTitle = strResp.Substring(strResp.IndexOf("id='song" + ChannelInfo[3,intChannelPlaying] + "'>"));
				strTitle = strTitle.Substring(10 + ChannelInfo[3,intChannelPlaying].Length, strTitle.IndexOf("</div>"));
				strTitle = strTitle.Substring(0, strTitle.Length - (10 + ChannelInfo[3,intChannelPlaying].Length)).Trim();		 

			}
			catch
			{
				// These placeholders are shown until a later fetch succeeds.
				strArtist = "Fetching Artist...";
				strTitle = "Fetching Title...";
			}
		}
		#endregion

		#region Timer Events
		private void tmrInfo_Tick(object sender, System.EventArgs e)
		{
			// if System is currently Executing This Event Exit
			if (bolBusy) {return; }

			// System Is Busy
			bolBusy = true;

			// With a 3000 ms interval, the counter runs 0 to 5 and then wraps, so a fetch happens
			// every 6 ticks, which is 18 seconds; between fetches the label switches between
			// artist and title on each tick.
			if (intInfoUpdate == 0) { GetChanInfo(); }
			if (intInfoUpdate == 5) { intInfoUpdate = -1; }

			if (bolToggle)
			{
				lblPrep.Text = strArtist;
			}
			else
			{
				lblPrep.Text = strTitle;
			}
			bolToggle = !bolToggle;
			intInfoUpdate++;
			bolBusy = false;
			// Checked after bolBusy is cleared, so the close call takes the Close branch instead
			// of putting the close off again.
			if (bolCloseApp)
			{
				tmrInfo.Enabled = false;
				mnuFile_Close_Click(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Every 1250 ms it switches between the two icons, which sit at the same position, so they
		/// seem to alternate in place.
		/// </summary>
		private void tmrFlash_Tick(object sender, System.EventArgs e)
		{
			// This following check is needed in-case mnuFile_Close_Click()
			//	has not been called since the Close event is executed within 
			//	this method and causes reentres into this method when the CF Close is called		
			if (bolFlashBusy) return;
			bolFlashBusy = true;

			pbSub.Visible = !(bolSubToggle);
			pbCDQ.Visible = bolSubToggle;
			bolSubToggle = !(bolSubToggle);

			bolFlashBusy = false;
			if (bolCloseApp)
			{
				tmrFlash.Enabled = false;
				mnuFile_Close_Click(this,EventArgs.Empty);
			}
		}
		#endregion
	}
}
