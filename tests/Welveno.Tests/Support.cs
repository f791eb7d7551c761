using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FaxService;
using Microsoft.Win32;
using Welveno.Preferences;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welveno.Tests
{
	/// <summary>
	/// Every test class shares it. Mono's window table keeps each control that got a window
	/// alive to the end, where its finalizer runs after GDI+ is shut down and crashes the runner:
	/// after the last test those finalizers are called off, and the rest run while GDI+ is up.
	/// </summary>
	[CollectionDefinition("Welveno")]
	public class Finalizing : ICollectionFixture<Finalizing>, IDisposable
	{
		public void Dispose()
		{
			Hashtable windows = (Hashtable)typeof(NativeWindow).GetField("window_collection", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			lock (windows)
			{
				foreach (NativeWindow window in windows.Values)
				{
					Control control = Control.FromHandle(window.Handle);
					if (control != null)
						GC.SuppressFinalize(control);
					if (control is Form)
						foreach (Form owned in ((Form)control).OwnedForms)
							GC.SuppressFinalize(owned);
				}
			}
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
	}

	/// <summary>
	/// The fax-service stand-in hosted in this process on port 80, started once over fresh
	/// settings, and what the tests share to drive the program's forms.
	/// </summary>
	static class Support
	{
		public static readonly FaxServer Server = start();
		private static int accounts;

		private static FaxServer start()
		{
			Registry.LocalMachine.OpenSubKey("SOFTWARE", true).DeleteSubKeyTree("Welveno", false);
			FaxServer server = new FaxServer();
			server.Start();
			return server;
		}

		/// <summary>
		/// A new account on the stand-in, set up in the settings as SetupNewAccountForm leaves it.
		/// </summary>
		public static Account NewAccount(double balance)
		{
			Server.PaymentsApproved = false;
			Account account = new Account();
			account.Username = "user" + (++accounts) + "_" + DateTime.Now.Ticks;
			account.Password = "secret";
			account.Name = "Test User";
			account.Email = account.Username + "@example.com";
			account.Balance = balance;
			lock (Server)
				Server.Accounts.Add(account.Username, account);

			UserPreferences preferences = UserPreferences.instance();
			preferences.Username = account.Username;
			preferences.Password = account.Password;
			preferences.EmailAddress = account.Email;
			preferences.save();
			return account;
		}

		/// <summary>
		/// Runs act with the hostname setting pointed elsewhere (where the service can't be
		/// reached), then points it back.
		/// </summary>
		public static void WithHostName(string hostName, Action act)
		{
			UserPreferences preferences = UserPreferences.instance();
			string saved = preferences.HostName;
			preferences.HostName = hostName;
			try
			{
				act();
			}
			finally
			{
				preferences.HostName = saved;
			}
		}

		public static string TempFile(string name, string contents)
		{
			string path = Path.Combine(Path.GetTempPath(), name);
			File.WriteAllText(path, contents);
			return path;
		}

		/// <summary>
		/// A pdf of the given number of pages, as a pdf writer lays out its page objects.
		/// </summary>
		public static string Pdf(string name, int pages)
		{
			string contents = "%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n2 0 obj << /Type /Pages /Count " + pages + " >> endobj\n";
			for (int i = 0; i < pages; i++)
				contents += (3 + i) + " 0 obj << /Type /Page /Parent 2 0 R >> endobj\n";
			return TempFile(name, contents + "%%EOF\n");
		}

		public static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		/// <summary>
		/// Runs a private method of the form, such as a handler, as the form itself would.
		/// </summary>
		public static object Call(object target, string name, params object[] args)
		{
			try
			{
				return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		public static void Click(object form, string handler)
		{
			Call(form, handler, form, EventArgs.Empty);
		}

		public static void WaitUntil(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(60);
			while (!condition())
			{
				Assert.True(DateTime.Now < end, "timed out");
				Application.DoEvents();
				Thread.Sleep(50);
			}
		}

		/// <summary>
		/// Answers the next message boxes, in order, as a user would click them; gives their texts.
		/// </summary>
		public static List<string> AnswerMessageBoxes(params DialogResult[] answers)
		{
			List<string> texts = new List<string>();
			Thread thread = new Thread(delegate()
			{
				foreach (DialogResult answer in answers)
				{
					Form box = waitForForm("MessageBoxForm");
					lock (texts)
						texts.Add(Field<string>(box, "msgbox_text"));
					DialogResult result = answer;
					box.BeginInvoke(new MethodInvoker(delegate() { box.DialogResult = result; }));
				}
			});
			thread.IsBackground = true;
			thread.Start();
			return texts;
		}

		/// <summary>
		/// When a window of type T opens, runs act on its own thread (act should close it).
		/// </summary>
		public static void WhenShown<T>(Action<T> act) where T : Form
		{
			Thread thread = new Thread(delegate()
			{
				T form = (T)waitForForm(typeof(T).Name);
				form.BeginInvoke(new MethodInvoker(delegate() { act(form); }));
			});
			thread.IsBackground = true;
			thread.Start();
		}

		// handles, not forms: a form kept alive to the end is finalized after Mono's shutdown of GDI+
		private static List<IntPtr> handled = new List<IntPtr>();

		private static Form waitForForm(string typeName)
		{
			while (true)
			{
				List<Form> open = new List<Form>();
				try
				{
					foreach (Form form in Application.OpenForms)
						open.Add(form);
				}
				catch (InvalidOperationException)
				{
				}
				foreach (Form form in open)
				{
					if (form != null && form.GetType().Name == typeName && form.Visible && form.IsHandleCreated && !handled.Contains(form.Handle))
					{
						handled.Add(form.Handle);
						return form;
					}
				}
				Thread.Sleep(100);
			}
		}
	}
}
