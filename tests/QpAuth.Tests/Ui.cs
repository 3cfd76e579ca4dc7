using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using com.obvolor.eportca;
using com.obvolor.eportca.interfacedefination;
using com.obvolor.qpauth.shell;
using com.obvolor.qpauth.webservice;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.obvolor.qpauth.tests
{
	/// <summary>
	/// The host's CA service as the tests hand it in: it records each call.
	/// </summary>
	public class RecordingCA : IEPortCA
	{
		public List<string> Calls = new List<string>();
		public void Init() { Calls.Add("Init"); }
		public Result AchieveCALink(params string[] args) { Calls.Add(string.Join(" ", args)); return new Result(); }
		public void release() { Calls.Add("release"); }
	}

	/// <summary>
	/// Opens the modules as the shell does, against the test database and a web service stand-in,
	/// and drives them the way a user does.
	/// </summary>
	public static class Ui
	{
		public const string DbConnstr = "Host=localhost;Database=qpauth_test;Username=qpauth;Password=qpauth";
		public const string Url = "http://localhost:18091/qpauth/";
		public static readonly string Messages = TempDir();
		public static readonly string RunDir = RunDirWith(DbConnstr, Url);
		static readonly WebServiceStub Service = StartService();

		static WebServiceStub StartService()
		{
			WebServiceStub service = new WebServiceStub(Url, Messages);
			service.Start();
			return service;
		}

		static string TempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "qpauth-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static string RunDirWith(string dbConnstr, string url)
		{
			string dir = TempDir();
			File.WriteAllLines(Path.Combine(dir, GlbVarible.CFG_FILE), new[] { "dbConnstr=" + dbConnstr, "WebServiceUrl=" + url });
			return dir;
		}

		/// <summary>Two manuals, three cards; C1 is granted to TEST-A, C3 is withdrawn from it.</summary>
		public static void ResetDb()
		{
			Sql("delete from CorpIcInfo; delete from IcCardInfo; delete from OperIcInfo; delete from OperDelIcInfo;" +
				"insert into CorpIcInfo values ('3301960001','TEST-A','E0002','1','A','0','3301980001'), ('3301960002','TEST-B','E0001','2','B','1','3301980002');" +
				"insert into IcCardInfo values ('C1'), ('C2'), ('C3');" +
				"insert into OperIcInfo values ('1','3301960001','TEST-A','E0002','3301980001','A','C1','1','0');" +
				"insert into OperDelIcInfo values ('1','3301960001','TEST-A','E0002','3301980001','A','C3','3','0');");
		}

		public static object Sql(string sql)
		{
			using (NpgsqlConnection conn = new NpgsqlConnection(DbConnstr))
			{
				conn.Open();
				return new NpgsqlCommand(sql, conn).ExecuteScalar();
			}
		}

		/// <summary>The rows of a table as "cop_ems_no ems_no card_code deal_flag".</summary>
		public static string[] Rows(string table)
		{
			List<string> rows = new List<string>();
			using (NpgsqlConnection conn = new NpgsqlConnection(DbConnstr))
			{
				conn.Open();
				using (NpgsqlDataReader reader = new NpgsqlCommand("select cop_ems_no, ems_no, card_code, deal_flag from " + table + " order by card_code", conn).ExecuteReader())
					while (reader.Read())
						rows.Add(string.Join(" ", reader.GetString(0), reader.GetString(1), reader.GetString(2), reader.GetString(3)));
			}
			return rows.ToArray();
		}

		public static string[] MessageFiles()
		{
			return Directory.GetFiles(Messages).OrderBy(f => f).ToArray();
		}

		/// <summary>Signs in and opens a module through the shell stand-in, then shows it.</summary>
		public static Form Open(string module, bool privCard = true, IEPortCA ca = null, string runDir = null)
		{
			Form form = QpAuthShell.Open(module, privCard, "1234", ca ?? new RecordingCA(), runDir ?? RunDir);
			form.Show();
			form.Activate();
			Application.DoEvents();
			return form;
		}

		/// <summary>
		/// Runs act while a timer answers the dialogs that it opens, in order: a DialogResult answers
		/// a message box, an Action&lt;Form&gt; handles any other dialog; a message box with no
		/// answer left gets OK. Returns the texts of the message boxes.
		/// </summary>
		public static List<string> Dialogs(Action act, params object[] answers)
		{
			List<string> texts = new List<string>();
			Queue<object> queue = new Queue<object>(answers);
			Form handled = null;
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
				if (dialog == null || dialog == handled)
					return;
				handled = dialog;
				object answer = queue.Count > 0 ? queue.Dequeue() : DialogResult.OK;
				FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
				if (text != null)
				{
					texts.Add((string)text.GetValue(dialog));
					dialog.DialogResult = (DialogResult)answer;
				}
				else
					((Action<Form>)answer)(dialog);
			};
			timer.Start();
			try
			{
				act();
				Application.DoEvents();
			}
			finally
			{
				timer.Stop();
				timer.Dispose();
			}
			return texts;
		}

		public static T Get<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		public static void Click(Form form, string button)
		{
			Get<Button>(form, button).PerformClick();
			Application.DoEvents();
		}

		public static string[] Items(Form form, string listBox)
		{
			return Get<ListBox>(form, listBox).Items.Cast<object>().Select(i => i.ToString()).ToArray();
		}

		public static string[] Manuals(Form form)
		{
			return Get<ListView>(form, "m_lvEmsList").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray();
		}

		/// <summary>Clicks the manual's row in the list, as a mouse click focuses and selects it.</summary>
		public static void Pick(Form form, string copEmsNo)
		{
			ListView list = Get<ListView>(form, "m_lvEmsList");
			list.Focus();
			ListViewItem item = list.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == copEmsNo);
			item.Focused = true;
			item.Selected = true;
			Application.DoEvents();
		}

		public static void Select(Form form, string listBox, string card)
		{
			ListBox box = Get<ListBox>(form, listBox);
			box.SelectedItems.Clear();
			box.SelectedItem = box.Items.Cast<object>().First(i => i.ToString() == card);
		}

		public static void ClickHeader(Form form, int column)
		{
			ListView list = Get<ListView>(form, "m_lvEmsList");
			typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { new ColumnClickEventArgs(column) });
			Application.DoEvents();
		}
	}
}
