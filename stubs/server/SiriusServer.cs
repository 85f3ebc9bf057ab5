// Stand-in for the Sirius web servers (www.sirius.com, mp.siriuscanada.ca), their stream host
// and the now-playing page (www.itsonsirius.net), which no longer exist: one HTTP server on
// port 80, routed by Host and path, that answers mp.siriuscanada.ca on 127.0.0.2 alone and the
// other names on 127.0.0.1 alone; stubs/hosts points those names there. Accounts
// come from accounts.txt, now-playing lines from nowplaying.txt, both read at each request.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace SiriusStub
{
	public class SiriusServer
	{
		#region Properties
		const string cstrSirius = "www.sirius.com";
		const string cstrSiriusCanada = "mp.siriuscanada.ca";
		const string cstrChan = "www.itsonsirius.net";
		const string cstrStreamHost = "stream.sirius.net";
		const string cstrRefused = "<html><body>Your session has expired. Please log in again.</body></html>";
		string strDataPath;
		static readonly IPAddress ipCanada = IPAddress.Parse("127.0.0.2");
		Random rndCodes = new Random();
		Hashtable colCaptchas = Hashtable.Synchronized(new Hashtable());	// captchaID -> code
		Hashtable colSessions = Hashtable.Synchronized(new Hashtable());	// JSESSIONID -> Session

		/// <summary>
		/// The code of the captcha issued last.
		/// </summary>
		public string LastCaptcha = string.Empty;

		class Session
		{
			public string strToken = string.Empty;
			public string strCaptchaID = string.Empty;
			public string[] arrAccount;	// user, password, type, cdq; null until logged in
			public string strBitrate = "low";
		}
		#endregion

		public SiriusServer(string strDataPath)
		{
			this.strDataPath = strDataPath;
		}

		static void Main(string[] args)
		{
			SiriusServer server = new SiriusServer(args.Length > 0 ? args[0] : ".");
			server.Start();
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start()
		{
			foreach (IPAddress ipServer in new IPAddress[] { IPAddress.Loopback, ipCanada })
			{
				TcpListener tcpListener = new TcpListener(ipServer, 80);
				tcpListener.Start();
				Thread thrListen = new Thread(Listen);
				thrListen.IsBackground = true;
				thrListen.Start(tcpListener);
			}
		}

		void Listen(object objListener)
		{
			while (true)
			{
				ThreadPool.QueueUserWorkItem(Serve, ((TcpListener)objListener).AcceptTcpClient());
			}
		}

		#region HTTP
		void Serve(object objClient)
		{
			using (TcpClient tcpClient = (TcpClient)objClient)
			try
			{
				NetworkStream nsClient = tcpClient.GetStream();
				string strHead = string.Empty;
				int intByte;
				while (!strHead.EndsWith("\r\n\r\n") && (intByte = nsClient.ReadByte()) >= 0)
				{
					strHead += (char)intByte;
				}
				string[] arrLines = strHead.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
				string strTarget = arrLines.Length > 0 ? arrLines[0].Split(' ')[1] : "/";
				Hashtable colHeaders = new Hashtable(StringComparer.OrdinalIgnoreCase);
				foreach (string strLine in arrLines)
				{
					int intColon = strLine.IndexOf(':');
					if (intColon > 0)
					{
						colHeaders[strLine.Substring(0, intColon).Trim()] = strLine.Substring(intColon + 1).Trim();
					}
				}
				string strHost = ((string)colHeaders["Host"] ?? string.Empty).Split(':')[0];
				string strType = "text/html";
				string strCookie = null;
				bool bolCanadian = ((IPEndPoint)tcpClient.Client.LocalEndPoint).Address.Equals(ipCanada);
				byte[] arrBody = ((strHost == cstrSiriusCanada) == bolCanadian) ? Route(strHost, strTarget, (string)colHeaders["Cookie"], ref strType, ref strCookie) : null;
				string strReply = (arrBody == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK") + "\r\n";
				arrBody = arrBody ?? Encoding.ASCII.GetBytes("<html><body>Not found</body></html>");
				strReply += "Content-Type: " + strType + "\r\nContent-Length: " + arrBody.Length + "\r\nConnection: close\r\n";
				if (strCookie != null)
				{
					strReply += "Set-Cookie: JSESSIONID=" + strCookie + "; Path=/\r\n";
				}
				byte[] arrHead = Encoding.ASCII.GetBytes(strReply + "\r\n");
				nsClient.Write(arrHead, 0, arrHead.Length);
				nsClient.Write(arrBody, 0, arrBody.Length);
				tcpClient.Client.Shutdown(SocketShutdown.Send);
			}
			catch (IOException)
			{
				// The client closed first, as PrepConnection may without reading the page.
			}
		}

		byte[] Route(string strHost, string strTarget, string strCookies, ref string strType, ref string strNewCookie)
		{
			int intQuery = strTarget.IndexOf('?');
			string strPath = intQuery < 0 ? strTarget : strTarget.Substring(0, intQuery);
			Hashtable colQuery = new Hashtable();
			foreach (string strPair in (intQuery < 0 ? string.Empty : strTarget.Substring(intQuery + 1)).Split('&'))
			{
				int intEquals = strPair.IndexOf('=');
				if (intEquals > 0)
				{
					colQuery[strPair.Substring(0, intEquals)] = Uri.UnescapeDataString(strPair.Substring(intEquals + 1));
				}
			}
			if (strHost == cstrChan)
			{
				return strPath == "/" ? Encoding.UTF8.GetBytes(NowPlaying()) : null;
			}
			if ((strHost != cstrSirius) && (strHost != cstrSiriusCanada))
			{
				return null;
			}
			if (strPath == "/")
			{
				return Encoding.ASCII.GetBytes("<html><body>Sirius Internet Radio</body></html>");
			}
			if (strPath.StartsWith("/mp/captcha/image/"))
			{
				strType = "image/jpeg";
				return Captcha((string)colCaptchas[strPath.Substring(18)]);
			}
			string strServlet = (strHost == cstrSiriusCanada) ? "/sirius/ca/servlet/" : "/sirius/servlet/";
			if (!strPath.StartsWith(strServlet))
			{
				return null;
			}

			// The session is the JSESSIONID cookie's; a request without one starts a new session.
			Session sesUser = null;
			foreach (string strCookie in (strCookies ?? string.Empty).Split(';'))
			{
				string[] arrCookie = strCookie.Trim().Split('=');
				if (arrCookie[0] == "JSESSIONID" && arrCookie.Length > 1)
				{
					sesUser = (Session)colSessions[arrCookie[1]];
				}
			}
			if (sesUser == null)
			{
				sesUser = new Session();
				strNewCookie = NewCode(24);
				colSessions[strNewCookie] = sesUser;
			}

			switch (strPath.Substring(strServlet.Length))
			{
				case "MediaPlayer":
					return Encoding.ASCII.GetBytes(MediaPlayer(sesUser, colQuery, strServlet, ref strType));
				case "MediaPlayerLogin/subscriber":
					return Encoding.ASCII.GetBytes(Login(sesUser, colQuery, "subscriber", "password"));
				case "MediaPlayerLogin/guest":
					return Encoding.ASCII.GetBytes(Login(sesUser, colQuery, "guest", "encryptedPassword"));
			}
			return null;
		}
		#endregion

		#region Sirius
		string MediaPlayer(Session sesUser, Hashtable colQuery, string strServlet, ref string strType)
		{
			string strActivity = (string)colQuery["activity"];
			if (strActivity == null)
			{
				// The login page: a new token, and a new captcha.
				sesUser.strCaptchaID = NewCode(16);
				colCaptchas[sesUser.strCaptchaID] = LastCaptcha = NewCode(5);
				return "<html><body><form action=\"/sirius/servlet/MediaPlayerLogin/subscriber\">"
					+ "<input type=\"hidden\" name=\"token\" value=\"" + NewToken(sesUser) + "\">"
					+ "<input type=\"hidden\" name=\"captchaID\" value=\"" + sesUser.strCaptchaID + "\">"
					+ "<img src=\"/mp/captcha/image/" + sesUser.strCaptchaID + "\">"
					+ "<input type=\"text\" name=\"captcha_response\"></form></body></html>";
			}
			if ((sesUser.arrAccount == null) || ((string)colQuery["token"] != sesUser.strToken))
			{
				return cstrRefused;
			}
			bool bolCDQ = sesUser.arrAccount[3] == "cdq";
			switch (strActivity)
			{
				case "player":
					return "<html><script>var token = \"" + NewToken(sesUser) + "\";</script><table><tr>"
						+ (bolCDQ ? "<td><a href=\"/sirius/servlet/MediaPlayer?activity=selectBitrate&bitrate=high\">CD Quality</a></td>" : string.Empty)
						+ "<td>Welcome, " + sesUser.arrAccount[0] + "</td></tr></table></html>";
				case "selectBitrate":
					string strBitrate = (string)colQuery["bitrate"];
					if ((strBitrate != "low") && !((strBitrate == "high") && bolCDQ))
					{
						return cstrRefused;
					}
					sesUser.strBitrate = strBitrate;
					return "<html><script>var token = \"" + NewToken(sesUser) + "\";</script></html>";
				case "selectStream":
					string strToken = NewToken(sesUser);
					return "<html><script>var token = \"" + strToken + "\";</script><OBJECT>"
						+ "<PARAM name=\"FileName\" value=\"" + strServlet + "MediaPlayer?activity=streamEntry&stream="
						+ colQuery["stream"] + "&token=" + strToken + "\"></OBJECT></html>";
				case "streamEntry":
					// Checks the token without renewing it: the player's page keeps the one it has.
					strType = "video/x-ms-asf";
					return "<ASX version=\"3.0\"><Entry><Ref href=\"http://" + cstrStreamHost + "/live/" + colQuery["stream"]
						+ "?bitrate=" + sesUser.strBitrate + "&campaign=null&partner=sirius_online_player&login_type=subscriber\"/></Entry></ASX>";
			}
			return cstrRefused;
		}

		string Login(Session sesUser, Hashtable colQuery, string strAccountType, string strPasswordKey)
		{
			string strCaptchaID = (string)colQuery["captchaID"] ?? string.Empty;
			string strCode = (string)colCaptchas[strCaptchaID];
			colCaptchas.Remove(strCaptchaID);
			string[] arrAccount = null;
			foreach (string strLine in File.ReadAllLines(Path.Combine(strDataPath, "accounts.txt")))
			{
				string[] arrFields = strLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if ((arrFields.Length == 4) && (arrFields[0] == (string)colQuery["username"]) && (arrFields[2] == strAccountType))
				{
					arrAccount = arrFields;
				}
			}
			if ((strCode == null) || (strCaptchaID != sesUser.strCaptchaID) || ((string)colQuery["token"] != sesUser.strToken)
				|| !string.Equals(strCode, (string)colQuery["captcha_response"], StringComparison.OrdinalIgnoreCase)
				|| (arrAccount == null) || (Md5Hex(arrAccount[1]) != (string)colQuery[strPasswordKey]))
			{
				sesUser.strToken = string.Empty;
				return "<html><body>The login, password or code is wrong.</body></html>";
			}
			sesUser.arrAccount = arrAccount;
			return "<html><script>window.location = \"/sirius/servlet/MediaPlayer?activity=player&token=" + NewToken(sesUser) + "\";</script></html>";
		}

		string NowPlaying()
		{
			StringBuilder sbPage = new StringBuilder("<html><body>\n");
			foreach (string strLine in File.ReadAllLines(Path.Combine(strDataPath, "nowplaying.txt")))
			{
				string[] arrFields = strLine.Split('|');
				if (arrFields.Length == 3)
				{
					sbPage.Append("<div id='artist" + arrFields[0].Trim() + "'>" + arrFields[1].Trim() + "</div>\n");
					sbPage.Append("<div id='song" + arrFields[0].Trim() + "'>" + arrFields[2].Trim() + "</div>\n");
				}
			}
			return sbPage.Append("</body></html>\n").ToString();
		}

		byte[] Captcha(string strCode)
		{
			if (strCode == null)
			{
				return null;
			}
			// Smaller than frmCaptcha's picture box, which libgdiplus leaves blank for a 24-bit
			// image no smaller than itself.
			using (Bitmap bmpCode = new Bitmap(120, 48))
			using (Graphics grCode = Graphics.FromImage(bmpCode))
			using (Font fntCode = new Font(FontFamily.GenericSansSerif, 20, FontStyle.Bold))
			using (MemoryStream msCode = new MemoryStream())
			{
				grCode.Clear(Color.White);
				lock (rndCodes)
				{
					for (int i = 0; i < 6; i++)
					{
						grCode.DrawLine(Pens.Gray, rndCodes.Next(120), rndCodes.Next(48), rndCodes.Next(120), rndCodes.Next(48));
					}
				}
				grCode.DrawString(strCode, fntCode, Brushes.DarkBlue, 8, 8);
				bmpCode.Save(msCode, ImageFormat.Jpeg);
				return msCode.ToArray();
			}
		}

		string NewToken(Session sesUser)
		{
			return sesUser.strToken = NewCode(20);
		}

		string NewCode(int intLength)
		{
			const string cstrChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
			char[] arrCode = new char[intLength];
			lock (rndCodes)
			{
				for (int i = 0; i < intLength; i++)
				{
					arrCode[i] = cstrChars[rndCodes.Next(cstrChars.Length)];
				}
			}
			return new string(arrCode);
		}

		static string Md5Hex(string strText)
		{
			StringBuilder sbHex = new StringBuilder();
			using (MD5 md5 = MD5.Create())
			{
				foreach (byte b in md5.ComputeHash(Encoding.ASCII.GetBytes(strText)))
				{
					sbHex.Append(b.ToString("x2"));
				}
			}
			return sbHex.ToString();
		}
		#endregion
	}
}
