using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share the exe's folder (Channels.txt, Settings.sav): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SiriusWM5.Tests
{
	/// <summary>
	/// Reaches the forms' private members by reflection, as the program's handlers join them.
	/// </summary>
	static class Program
	{
		const BindingFlags cFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
		static BlockingCollection<Action> colWork;
		static SiriusStub.SiriusServer server;

		/// <summary>
		/// The one stand-in server of the test run, serving the data files copied beside the tests.
		/// </summary>
		public static SiriusStub.SiriusServer Server
		{
			get
			{
				if (server == null)
				{
					server = new SiriusStub.SiriusServer(AppPath(string.Empty));
					server.Start();
				}
				return server;
			}
		}

		/// <summary>
		/// Runs a test's body on the one thread that owns every form, as the program's own
		/// thread does.
		/// </summary>
		public static void OnUI(Action actBody)
		{
			if (colWork == null)
			{
				colWork = new BlockingCollection<Action>();
				Thread thrUI = new Thread(delegate()
				{
					foreach (Action act in colWork.GetConsumingEnumerable())
					{
						act();
					}
				});
				thrUI.IsBackground = true;
				thrUI.SetApartmentState(ApartmentState.STA);
				thrUI.Start();
			}
			Exception exFault = null;
			ManualResetEvent mreDone = new ManualResetEvent(false);
			colWork.Add(delegate
			{
				try
				{
					actBody();
				}
				catch (Exception ex)
				{
					exFault = ex;
				}
				mreDone.Set();
			});
			mreDone.WaitOne();
			if (exFault != null)
			{
				ExceptionDispatchInfo.Capture(exFault).Throw();
			}
		}

		public static string AppPath(string strFile)
		{
			return Path.Combine(Path.GetDirectoryName(typeof(frmMain).Assembly.Location), strFile);
		}

		public static object Get(object obj, string strName)
		{
			return obj.GetType().GetField(strName, cFlags).GetValue(obj);
		}

		public static void Set(object obj, string strName, object objValue)
		{
			obj.GetType().GetField(strName, cFlags).SetValue(obj, objValue);
		}

		public static object Call(object obj, string strName, params object[] arrArgs)
		{
			return obj.GetType().GetMethod(strName, cFlags).Invoke(obj, arrArgs);
		}

		public static void Handle(object obj, string strHandler)
		{
			Call(obj, strHandler, obj, EventArgs.Empty);
		}

		/// <summary>
		/// A user's click: under Mono a box raises CheckStateChanged on a click, not on a set.
		/// </summary>
		public static void Click(Control ctl)
		{
			Call(ctl, "OnClick", EventArgs.Empty);
		}

		/// <summary>
		/// A started frmMain, shown as Application.Run shows it, which raises Load: a Settings.sav is written beside the exe first, or removed.
		/// </summary>
		public static frmMain Start(string strSettings)
		{
			File.Delete(AppPath("Settings.sav"));
			if (strSettings != null)
			{
				File.WriteAllText(AppPath("Settings.sav"), strSettings);
			}
			frmMain f = new frmMain();
			f.Show();
			return f;
		}

		/// <summary>
		/// Answers the next modal form of type T from Application.Idle.
		/// </summary>
		public static EventHandler OnDialog<T>(Action<T> actAnswer) where T : Form
		{
			EventHandler ehIdle = null;
			ehIdle = delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					if (f is T && f.Visible)
					{
						Application.Idle -= ehIdle;
						actAnswer((T)f);
						return;
					}
				}
			};
			Application.Idle += ehIdle;
			return ehIdle;
		}
	}
}
