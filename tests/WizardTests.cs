/*
 * Drives the install and configuration wizard end to end. Each test first calls Folder, which sets
 * db, dir and stubs, so it must come before Run, Install, Property or Dispose. The test then calls
 * Run, or Install, which adds the shared field steps and walks the tabs, to feed WizardHost step
 * lines on standard input. Results are judged from the exit code, the "box:" and "name: value"
 * lines in the output, the rewritten Web.config, and queries made through Sql against the server
 * on port 3307. xUnit makes a new instance for each test and disposes it afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using MySqlConnector;
using Xunit;

namespace ProjectTracking.Tests
{
	/// <summary>
	/// The install and configuration wizard as its users run it: a copy of web/ProjectTrackingConfig.exe
	/// in a scratch folder with its own Web.config (database pt_wizard_test*), started through its Main
	/// by WizardHost (under xvfb-run when there is no X display) and worked through its controls.
	/// </summary>
	public class WizardTests : IDisposable
	{
		/// <summary>
		/// Output line for the wizard's completion message box; its presence tells a finished
		/// install from a failed or cancelled one.
		/// </summary>
		const string Ok = "box: Installation of Project Tracking successfully completed";
		/// <summary>
		/// Steps that fill the required licence, application and email fields with trial licensing.
		/// EachTabRefusesAnEmptyOrMalformedFieldAndStays takes Fields[3] to Fields[6], the four
		/// notification addresses, by index, so their order matters.
		/// </summary>
		static readonly string[] Fields = { "click rbTrial", "set txtAppAlias http://127.0.0.1:8080/", "set txtSmtp smtp.example.com",
			"set txtBuildNotif build@example.com", "set txtSubsNotif subs@example.com", "set txtTaskComment comment@example.com", "set txtTaskNotif task@example.com" };
		/// <summary>
		/// Set by Folder: the test's database name, the scratch folder (working directory and HOME
		/// of each run), and the folder of stub commands put first on PATH.
		/// </summary>
		string db, dir, stubs;

		/// <summary>A scratch folder with the wizard and a Web.config for database name (dropped first).</summary>
		void Folder(string name)
		{
			db = name;
			// Dropping first means a rerun starts with no database even if an earlier run left one
			// behind.
			Sql("drop database if exists " + db);
			dir = Path.Combine(Path.GetTempPath(), db);
			Directory.CreateDirectory(dir);
			string web = AppDomain.CurrentDomain.BaseDirectory;
			// Climbs one directory at a time from the test binaries' folder until it finds the
			// folder that holds web/ProjectTrackingConfig.exe; stubs and web sit side by side
			// under it.
			while (!File.Exists(Path.Combine(web, "web", "ProjectTrackingConfig.exe")))
				web = Path.GetDirectoryName(web);
			stubs = Path.Combine(web, "stubs");
			web = Path.Combine(web, "web");
			// Only executables, libraries and .exe.config files are copied, so the Web.config in
			// the folder is the one written below.
			foreach (string f in Directory.GetFiles(web))
				if (Regex.IsMatch(f, @"\.(exe|dll|exe\.config)$"))
					File.Copy(f, Path.Combine(dir, Path.GetFileName(f)), true);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WizardHost.exe"), Path.Combine(dir, "WizardHost.exe"), true);
			// WizardHost is the entry executable, so the wizard's configuration is copied under
			// WizardHost's name for the hosted process to read it.
			File.Copy(Path.Combine(dir, "ProjectTrackingConfig.exe.config"), Path.Combine(dir, "WizardHost.exe.config"), true);
			File.WriteAllText(Path.Combine(dir, "Web.config"), Regex.Replace(File.ReadAllText(Path.Combine(web, "Web.config")),
				"(key=\"ConnectionString\" value=\")[^\"]*", "${1}server=127.0.0.1,3307;database=" + db + ";uid=pt;pwd=pt;"));
		}

		/// <summary>
		/// Cleans up only the db and dir of the most recent Folder call.
		/// </summary>
		public void Dispose()
		{
			Sql("drop database if exists " + db);
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Runs the wizard in the folder (also its HOME, where Mono keeps the file dialog's last folder)
		/// with the arguments and WizardHost steps, for at most 150 seconds; its exit code and output.
		/// </summary>
		Tuple<int, string> Run(string args, params string[] steps)
		{
			// With no DISPLAY the command is xvfb-run -a timeout 150 mono WizardHost.exe args,
			// giving the forms a virtual X server on a free display; with one it is timeout 150
			// mono WizardHost.exe args.
			bool x = Environment.GetEnvironmentVariable("DISPLAY") == null;
			var start = new ProcessStartInfo(x ? "xvfb-run" : "timeout", (x ? "-a timeout " : "") + "150 mono WizardHost.exe " + args)
				{ WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
			// Keeps the file dialog's remembered folder inside the scratch folder, apart from
			// other runs.
			start.EnvironmentVariables["HOME"] = dir;
			// stubs/rundll32 on the PATH opens the site with the "browser" echo, which prints its address.
			start.EnvironmentVariables["PATH"] = stubs + ":" + start.EnvironmentVariables["PATH"];
			// Makes the address the wizard opens appear on its own line in the captured output.
			start.EnvironmentVariables["BROWSER"] = "echo";
			var p = Process.Start(start);
			// All steps are written at once, one per line, and stdin is closed so WizardHost sees
			// the end of input after the last step.
			p.StandardInput.Write(string.Join("\n", steps));
			p.StandardInput.Close();
			// Output is read to the end before WaitForExit so a child that fills the pipe cannot
			// block the wait.
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return Tuple.Create(p.ExitCode, output);
		}

		/// <summary>Runs sql in the database (none when ""), with args as @p0, @p1...; the first value.</summary>
		static object Sql(string sql, string database = "", params object[] args)
		{
			// An empty database leaves no default schema, so such statements must not need one, as
			// with drop database.
			using (var c = new MySqlConnection("Server=127.0.0.1;Port=3307;Uid=pt;Pwd=pt;Database=" + database))
			{
				c.Open();
				var cmd = new MySqlCommand(sql, c);
				// Arguments become @p0, @p1 and so on in order; Property passes name and group as
				// @p0 and @p1.
				for (int i = 0; i < args.Length; i++)
					cmd.Parameters.AddWithValue("@p" + i, args[i]);
				// ExecuteScalar gives the first column of the first row, or null when there is no
				// row, which the Assert.Null checks rely on; count(*) arrives as a long, hence the
				// 1L literals.
				return cmd.ExecuteScalar();
			}
		}

		/// <summary>
		/// Reads one setting of the test database by name and group.
		/// </summary>
		string Property(string name, string group)
		{
			return (string)Sql("select PropertyValue from ctAppProperty where PropertyName = @p0 and PropertyGroup = @p1", db, name, group);
		}

		Tuple<int, string> Install(params string[] more)
		{
			// The address as first argument selects the install path; after Fields and the
			// caller's steps it clicks Next four times and then Finish, so each tab's checks run
			// first.
			return Run("http://127.0.0.1:8080/", Join(Fields, more, new[] { "click btnNext", "click btnNext", "click btnNext", "click btnNext", "click btnFinish" }));
		}

		/// <summary>
		/// Concatenates step arrays in order into one array for Run's params.
		/// </summary>
		static string[] Join(params string[][] parts)
		{
			var all = new System.Collections.Generic.List<string>();
			foreach (var part in parts)
				all.AddRange(part);
			return all.ToArray();
		}

		[Fact]
		public void InstallCreatesTheDatabaseRunsTheScriptAndWritesPropertiesAndWebConfig()
		{
			Folder("pt_wizard_test1");
			// Expiry time 30 must reach Web.config as ExpiryTime, and trial licensing is stored as
			// LicenseType "0".
			var r = Install("set txtExpireTime 30", "set txtDatabase " + db);
			Assert.Contains(Ok, r.Item2);
			Assert.Equal(0, r.Item1);
			Assert.Equal("0", Property("LicenseType", "License"));
			Assert.Equal("smtp.example.com", Property("SMTPServer", "Server"));
			Assert.Equal("build@example.com", Property("Email_From", "Build"));
			Assert.Equal(1L, Sql("select count(*) from ctUser where UserName = 'admin'", db));
			string config = File.ReadAllText(Path.Combine(dir, "Web.config"));
			Assert.Contains("database=" + db + ";", config);
			Assert.Contains("key=\"ExpiryTime\" value=\"30\"", config);
		}

		[Fact]
		public void ReconfigureCreatesAMissingDatabaseThenLoadsItsFieldsAndOnlyUpdatesProperties()
		{
			Folder("pt_wizard_test2");
			// No address argument: Finish is clicked straight away, and the missing database is
			// offered for creation before completion.
			var r = Run("", Join(Fields, new[] { "click btnFinish" }));
			Assert.Contains("box: Database " + db + " does not exist! Do you want to create new empty ProjectTracking.NET database?", r.Item2);
			Assert.Contains(Ok, r.Item2);
			// Removing role 3 leaves the database looking damaged, so the second run asks about
			// repair.
			Sql("delete from atRole where IdRole = 3", db);
			// "answer No" is queued ahead of the click that raises the repair question; refusing
			// keeps role 3 missing while the new SMTP server is still saved.
			r = Run("", "print txtSubsNotif", "set txtSmtp mail.example.com", "answer No", "click btnFinish");
			Assert.Contains("txtSubsNotif: subs@example.com", r.Item2);
			Assert.Contains("already exist! Do you want to repair it?", r.Item2);
			Assert.Equal(0, r.Item1);
			Assert.Equal("mail.example.com", Property("SMTPServer", "Server"));
			Assert.Equal(0L, Sql("select count(*) from atRole where IdRole = 3", db));
		}

		[Fact]
		public void RepairKeepsUsersAndDataAndRestoresTheDefaultRolesAndRights()
		{
			Folder("pt_wizard_test3");
			Assert.Contains(Ok, Install().Item2);
			// Counts from a fresh install, compared after repair.
			long roles = (long)Sql("select count(*) from atRole", db), rights = (long)Sql("select count(*) from atRight", db);
			long developer = (long)Sql("select count(*) from atRoleRight where RoleId = 1", db);
			// Breaks role 1's name and rights, removes roles 3 and 12, admin's global role 12 and
			// one right, and adds a user and an SMTP value that repair must keep.
			Sql("update atRole set Description = 't_renamed' where IdRole = 1; delete from atRoleRight where RoleId = 1", db);
			Sql("insert into ctUser(UserName) values('t_kept');"
				+ "delete from atRole where IdRole in (3, 12); delete from atUserGlobalRole where RoleId = 12; delete from atRight limit 1;"
				+ "update ctAppProperty set PropertyValue = 'kept.example.com' where PropertyName = 'SMTPServer'", db);
			var r = Run("", "answer Yes", "click btnFinish");
			Assert.Contains(Ok, r.Item2);
			Assert.Equal(1L, Sql("select count(*) from ctUser where UserName = 't_kept'", db));
			Assert.Equal("kept.example.com", Property("SMTPServer", "Server"));
			Assert.Equal(roles, Sql("select count(*) from atRole", db));
			Assert.Equal(rights, Sql("select count(*) from atRight", db));
			// Repair gives admin back global role 12.
			Assert.Equal(1L, Sql("select count(*) from atUserGlobalRole g join ctUser u on u.IdUser = g.UserId where u.UserName = 'admin' and g.RoleId = 12", db));
			Assert.Equal("Developer", Sql("select Description from atRole where IdRole = 1", db));
			Assert.Equal(developer, Sql("select count(*) from atRoleRight where RoleId = 1", db));
		}

		[Fact]
		public void RunTheApplicationOpensItsAddressInTheBrowser()
		{
			Folder("pt_wizard_test10");
			// Ticking chkRunApp makes a successful install exit with 1 and print the address
			// through the stub rundll32 and echo.
			var r = Install("set txtDatabase " + db, "click chkRunApp");
			Assert.Contains(Ok, r.Item2);
			Assert.Equal(1, r.Item1);
			// Carriage returns are removed so the line match holds with either line-break style.
			Assert.Contains("\nhttp://127.0.0.1:8080/\n", r.Item2.Replace("\r", ""));
		}

		[Fact]
		public void WindowsAuthenticationConnectsAsThisMachinesAccount()
		{
			Folder("pt_wizard_test11");
			// With Windows authentication, Web.config gets empty uid and pwd plus integrated
			// security=SSPI, and the database is still created and seeded.
			var r = Run("", Join(Fields, new[] { "click rbWinAuth", "click btnFinish" }));
			Assert.Contains(Ok, r.Item2);
			Assert.Contains("uid=;pwd=;integrated security=SSPI", File.ReadAllText(Path.Combine(dir, "Web.config")));
			Assert.Equal(1L, Sql("select count(*) from ctUser where UserName = 'admin'", db));
		}

		[Fact]
		public void TheLicenceKeyLoadsFromAFile()
		{
			Folder("pt_wizard_test4");
			File.WriteAllText(Path.Combine(dir, "key.txt"), "S2V5IGZyb20gYSBmaWxl\n");
			// "file" supplies the path the file dialog returns; Cancel ends the run with exit code
			// 255.
			var r = Run("http://x/", "file " + Path.Combine(dir, "key.txt"), "click btnLoadLicence", "print txtLicenceNum", "click btnCancel");
			Assert.Contains("txtLicenceNum: S2V5IGZyb20gYSBmaWxl\n", r.Item2);
			Assert.Equal(255, r.Item1);
		}

		[Fact]
		public void TrialNeedsNoKeyWhileAKeyThatDoesNotVerifyIsRefused()
		{
			Folder("pt_wizard_test5");
			// With a key that fails verification, Next shows the invalid-key box and stays on
			// License; switching to trial lets Next reach Application.
			var r = Run("http://x/", "set cmbNumberOfLicenses 5", "set txtFirstName Ann", "set txtLastName Lee", "set txtCompany Acme",
				"set txtLicenceNum QUJDRA==", "click btnNext", "print tcSection", "click rbTrial", "click btnNext", "print tcSection", "click btnCancel");
			Assert.Contains("box: License key is invalid\ntcSection: License\ntcSection: Application\n", r.Item2);
		}

		[Fact]
		public void EachTabRefusesAnEmptyOrMalformedFieldAndStays()
		{
			Folder("pt_wizard_test6");
			// On each tab a blank or bad field is tried: licence count, cleared alias, malformed
			// task address, cleared database server. The expected block requires each refusal to
			// be followed directly by its unchanged tab.
			var r = Run("http://x/", "click btnNext", "print tcSection", "click rbTrial", "click btnNext",
				"set txtAppAlias", "click btnNext", "print tcSection", "set txtAppAlias http://x/", "click btnNext",
				"set txtSmtp smtp.example.com", "set txtTaskNotif task@", "click btnNext", "print tcSection",
				Fields[3], Fields[4], Fields[5], Fields[6], "click btnNext", "set txtDbServer", "click btnNext", "print tcSection", "click btnCancel");
			Assert.Contains("box: Must specify number of licenses\ntcSection: License\n"
				+ "box: Must specify application alias\ntcSection: Application\n"
				+ "box: Must specify valid 'Task notification' email address\ntcSection: Email\n"
				+ "box: Must specify database server address\ntcSection: Database\n", r.Item2);
		}

		[Fact]
		public void AnInvalidDatabaseNameIsRefused()
		{
			Folder("pt_wizard_test7");
			// A name starting with a digit is refused before any database prompt, and no such
			// database appears.
			var r = Run("", Join(Fields, new[] { "set txtDatabase 7pt_wizard_test7", "click btnFinish", "click btnCancel" }));
			Assert.Contains("box: Must specify valid database name\n", r.Item2);
			Assert.DoesNotContain("Database ", r.Item2);
			Assert.Null(Sql("select name from master.sysdatabases where name = '7pt_wizard_test7'"));
		}

		[Fact]
		public void TestEmailRecordsOneMessagePerSenderInThePubsOutbox()
		{
			Folder("pt_wizard_test8");
			// Ticks make the recipient unique, so counts in the shared pubs outbox see only this
			// run's rows.
			string to = "to" + DateTime.Now.Ticks + "@example.com";
			// Both sends go to the same recipient: the first, with an SMTP server, passes all four
			// tests; the second, after clearing txtSmtp, fails all four.
			var r = Run("", Join(Fields, new[] { "click cbAuthenticate", "set txtBuildMailUser bu", "set txtBuildMailPass bp",
				"click tpEmail", "click btnCheckEmail", "set txtEmailTo nobody", "click btnSend", "set txtEmailTo " + to, "click btnSend", "print lblEmailInfo",
				"set txtSmtp", "click btnCheckEmail", "set txtEmailTo " + to, "click btnSend", "print lblEmailInfo", "click btnCancel" }));
			Assert.Contains("box: Must specify valid email address\nlblEmailInfo: Build notification passed!\nSubscription notification passed!\n"
				+ "Task comment passed!\nTask assignment passed!\n", r.Item2);
			// Without an SMTP server the mail can't be sent, and each test says so.
			Assert.Contains("box: The email could not be sent.\nlblEmailInfo: Build notification failed!\nSubscription notification failed!\n"
				+ "Task comment failed!\nTask assignment failed!\n", r.Item2);
			// Four rows show the passed messages were recorded and the failed send added none.
			Assert.Equal(4L, Sql("select count(*) from EmailOutbox where Recipient = @p0", "pubs", to));
			// The build message carries the user and password set with cbAuthenticate.
			Assert.Equal("build@example.com bu bp smtp.example.com Testing email account Build notification!", Sql(
				"select concat_ws(' ', Sender, UserName, Password, SmtpServer, Subject) from EmailOutbox where Recipient = @p0 and UserName = 'bu'", "pubs", to));
			// Dispose drops only the test database, so these outbox rows are removed here.
			Sql("delete from EmailOutbox where Recipient = @p0", "pubs", to);
		}

		[Fact]
		public void AFailedInstallationIsReportedAndTheWizardStaysOpen()
		{
			// A login that may not create databases: the creation fails.
			Folder("pt_wizard_test12");
			// A login for both host forms that can only read master, so creating the database
			// fails with access denied.
			foreach (string host in new[] { "127.0.0.1", "localhost" })
				Sql("create user if not exists 'pt_wizard_reader'@'" + host + "' identified by 'pw'; grant select on master.* to 'pt_wizard_reader'@'" + host + "'");
			string[] finish = { "click btnNext", "click btnNext", "click btnNext", "click btnNext", "click btnFinish", "click btnCancel" };
			var r = Run("http://127.0.0.1:8080/", Join(Fields, new[] { "set txtDatabase " + db, "set txtUserId pt_wizard_reader", "set txtPassword pw" }, finish));
			Assert.Contains("box: Access denied for user 'pt_wizard_reader'", r.Item2);
			Assert.DoesNotContain(Ok, r.Item2);
			Assert.Equal(255, r.Item1);
			// Web.config that has no settings to write: the database this run made is dropped again.
			Folder("pt_wizard_test13");
			File.WriteAllText(Path.Combine(dir, "Web.config"), "<configuration />");
			r = Run("http://127.0.0.1:8080/", Join(Fields, new[] { "set txtDatabase " + db, "set txtDbServer 127.0.0.1,3307", "set txtUserId pt", "set txtPassword pt" }, finish));
			// The failure surfaces as the .NET null-reference message in a box, and the run ends
			// with 255 after Cancel.
			Assert.Contains("box: Object reference not set to an instance of an object", r.Item2);
			Assert.DoesNotContain(Ok, r.Item2);
			Assert.Equal(255, r.Item1);
			Assert.Null(Sql("select name from master.sysdatabases where name = @p0", "", db));
		}

		[Fact]
		public void UninstallDropsTheDatabaseOfWebConfig()
		{
			Folder("pt_wizard_test9");
			Sql("create database " + db);
			// The scratch folder and "uninstall" select uninstall, which reads the database from
			// its Web.config; success exits with 1.
			var r = Run(dir + " uninstall");
			Assert.Equal(1, r.Item1);
			Assert.Null(Sql("select name from master.sysdatabases where name = @p0", "", db));
		}

		[Fact]
		public void UninstallWithAMissingDatabaseReportsFailure()
		{
			Folder("pt_wizard_test10");
			// When the database does not exist, the server's unknown-database error is shown and
			// the exit code is 255.
			var r = Run(dir + " uninstall");
			Assert.Equal(255, r.Item1);
			Assert.Contains("box: Unknown database '" + db + "'", r.Item2);
		}
	}
}
