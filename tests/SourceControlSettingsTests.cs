/*
 * Exercises the source-control configuration pages, the subscriptions and their scheduler, and
 * password change through a logged-in Browser, checking results in the database through Db. Each
 * test's Setup first clears the subscriptions and queued mail of its user name. It then creates a
 * project, a developer with an e-mail address, and two files added straight through sp_scAddFile.
 * Subscription rows are inserted directly so that the scheduler tests set their counters and
 * hours. RunScheduler starts the scheduler from its control panel, polls the outbox through
 * Setup.Mails, and stops it again.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static ProjectTracking.Tests.Site;

namespace ProjectTracking.Tests
{
	/// <summary>
	/// SourceControl preferences, file types, subscriptions and their scheduler, password.
	/// </summary>
	public class SourceControlSettingsTests
	{
		/// <summary>
		/// UI is the root of the pages; Sub is the subscription folder and Types the file-type
		/// list.
		/// </summary>
		const string UI = "/SourceControl/UI/", Sub = UI + "Subscription/", Types = UI + "Configure/File/Types.aspx";

		/// <summary>
		/// A developer (password pw, e-mail name@example.com) of project name, working folder
		/// C:\w\name, holding the files \a.txt and \s\b.txt; no subscriptions, no queued mail.
		/// </summary>
		class Setup
		{
			public int U, P, A, B;
			public string Name;
			public Setup(string name)
			{
				Name = name;
				// Deletes the subscriptions of a user with this name, their file rows (a left
				// join, so subscriptions without files go too) and mail to this address, so a test
				// starts with none even if the name was used before.
				Db.Scalar(@"delete s, f from scSubscription s join ctUser u on u.IdUser = s.UserId left join scSubscriptionFile f on f.SubscriptionId = s.IdSubscription
					where u.UserName = @p0; delete from ctEmailOutbox where Recipient = @p1", name, Mail);
				P = Db.AddScProject(name);
				U = Db.AddDeveloper(name, P, Dir);
				// Gives the user the address that the outbox rows are matched on.
				Db.Scalar("update ctUser set Email = @p1, SendCredentials = 1 where IdUser = @p0", U, Mail);
				A = File(@"\a.txt");
				B = File(@"\s\b.txt");
			}
			public string Mail => Name + "@example.com";
			public string Dir => @"C:\w\" + Name;
			/// <summary>
			/// Adds the file through sp_scAddFile and then finds its id by project and relative
			/// path; \s\b.txt means folder \s\ and name b.txt.
			/// </summary>
			public int File(string rel) => Convert.ToInt32(Db.Scalar(@"call sp_scAddFile(@p0, @p1, 1, 1, '0CC175B9C0F1B6A831C399E269772661', 'x', null, @p2, @r);
				select f.IdFile from scFile f join scFolder fo on fo.IdFolder = f.FolderId where fo.ProjectId = @p2 and concat(fo.RelativePath, f.Name) = @p3", U, Dir + rel, P, rel));
			/// <summary>A subscription holding file A; returns its id.</summary>
			public int Subscription(string description, string type, int? hour, int max, int count, string url = "")
			{
				// Writes the row directly: hour is null for types without one, and ChangesMax and
				// ChangesCount are what the scheduler compares; URL is the site address put into
				// the mail's link.
				int id = Convert.ToInt32(Db.Scalar(@"insert into scSubscription(UserId, Description, Type, Hour, ChangesMax, ChangesCount, URL)
					values(@p0, @p1, @p2, @p3, @p4, @p5, @p6); select last_insert_id()", U, description, type, hour, max, count, url));
				Db.Scalar("insert into scSubscriptionFile values(@p0, @p1)", id, A);
				return id;
			}
			/// <summary>Logs the developer in, which logs off whoever logged in before (the trial's one seat).</summary>
			public Browser LogIn(string password = "pw") => Site.LogIn(Name, password);
			public string Row(string sql) => Convert.ToString(Db.Scalar(sql, U));
			/// <summary>
			/// The subjects of the user's queued mail, oldest first and comma-joined; "" when there
			/// is none.
			/// </summary>
			public string Mails => Row("select group_concat(Subject order by IdEmail) from ctEmailOutbox e join ctUser u on u.Email = e.Recipient where u.IdUser = @p0");
		}

		/// <summary>Starts the scheduler on the control panel, waits for mail to the user (or 3 s), stops it.</summary>
		static void RunScheduler(Browser b, Setup s, int mails)
		{
			b.Get(Sub + "Scheduler/ControlPanel.aspx");
			b.Post("btnStart");
			Assert.Contains("The scheduler is running.", b.Html);
			// Polls every 100 ms, up to 30 times, until at least mails subjects are queued; an
			// empty Mails splits to one "" entry, which the filter drops.
			for (int i = 0; i < 30 && s.Mails.Split(',').Count(m => m != "") < mails; i++) Thread.Sleep(100);
			// The extra half second gives any further mail time to be queued, so the tests can
			// assert that none came.
			Thread.Sleep(500);
			b.Post("btnStop");
			Assert.Contains("The scheduler is stopped.", b.Html);
		}

		[Fact]
		public void TheConfigurationHubLinksToPreferencesFileTypesAndPassword()
		{
			var b = new Setup("t6_hub").LogIn();
			b.Get(UI + "Configure/Main.aspx");
			Assert.Equal(UI + "Configure/Main.aspx", b.Path);
			foreach (var link in new[] { "Preferences.aspx", "File/Types.aspx", "../User/ChangePassword.aspx" })
				Assert.Contains("href=\"" + link + "\"", b.Html);
		}

		[Fact]
		public void PreferencesShowDeletedFilesOnTheMainScreenAndGiveHistoryTheDiffTool()
		{
			var s = new Setup("t6_pref");
			// Marks a third file deleted directly; the main screen hides it until the preference
			// is on.
			Db.Scalar("update scFile set Deleted = 1 where IdFile = @p0", s.File(@"\gone.txt"));
			var b = s.LogIn();
			b.Get(UI + "scMainFull.aspx");
			Assert.DoesNotContain("gone.txt", b.Html);
			b.Get(UI + "Configure/Preferences.aspx");
			// Saving returns to the main screen, which now lists gone.txt.
			b.Post("btnOk", "chkShowDeletedFiles", "on", "tbDiffTool", @"C:\diff.exe", "tbDiffToolParams", "-a %1 %2");
			Assert.Equal(UI + "scMainFull.aspx", b.Path);
			Assert.Contains("gone.txt", b.Html);
			// History carries the diff tool and its parameters in hidden inputs.
			b.Get(UI + "File/History.aspx?FileId=" + s.A);
			Assert.Contains("id=\"tbDiffTool\" type=\"hidden\" value=\"C:\\diff.exe\"", b.Html);
			Assert.Contains("id=\"tbDiffToolParams\" type=\"hidden\" value=\"-a %1 %2\"", b.Html);
			b.Get(UI + "Configure/Preferences.aspx");
			Assert.Contains("value=\"-a %1 %2\"", b.Html);
		}

		[Fact]
		public void FileTypesAreListedAddedAndEdited()
		{
			// Deletes earlier .t6 types so the add below does not meet an existing extension.
			Db.Scalar("delete from scFileType where Extension like '.t6%'");
			var b = new Setup("t6_types").LogIn();
			b.Get(Types);
			b.Get(UI + "Configure/File/" + Regex.Match(b.Html, "href=\"(TypesAdd.aspx)\"").Groups[1].Value);
			b.Post("btnOK", "tbExtension", ".t6a", "tbDescription", "Six A");
			Assert.Equal(Types, b.Path);
			// The edit link is found by its row text .t6a.
			string edit = Regex.Match(b.Html, "href=\"(TypesUpdate.aspx\\?FileTypeId=\\d+)\">.t6a<").Groups[1].Value;
			b.Get(UI + "Configure/File/" + edit);
			Assert.Contains("value=\"Six A\"", b.Html);
			b.Post("btnOK", "tbExtension", ".t6b", "tbDescription", "Six B");
			Assert.Equal(Types, b.Path);
			Assert.Contains(">.t6b</a></td><td>Six B</td>", b.Html);
			b.Get(UI + "Configure/File/TypesUpdate.aspx?FileTypeId=999999");
			// An unknown id shows the DataRowCollection error for an empty table.
			Assert.Equal("There is no row at position 0.", Err(b.Html));
		}

		[Fact]
		public void AFileTypeExtensionAlreadyUsedIsRefused()
		{
			// Two types exist, so both adding .t6x again and renaming .t6y to .t6x collide.
			Db.Scalar("delete from scFileType where Extension like '.t6%'; insert into scFileType(Extension, Description) values('.t6x', 'x'), ('.t6y', 'y')");
			var b = new Setup("t6_dup").LogIn();
			b.Get(UI + "Configure/File/TypesAdd.aspx");
			b.Post("btnOK", "tbExtension", ".t6x", "tbDescription", "again");
			Assert.Equal("Right not added because unexpected error occurred.", Err(b.Html));
			b.Get(UI + "Configure/File/TypesUpdate.aspx?FileTypeId=" + Db.Scalar("select IdFileType from scFileType where Extension = '.t6y'"));
			b.Post("btnOK", "tbExtension", ".t6x");
			Assert.Equal("Can't update file type data because unexpected error occurred.", Err(b.Html));
			// Both descriptions are unchanged after the refusals.
			Assert.Equal("x,y", Db.Scalar("select group_concat(Description order by Extension) from scFileType where Extension like '.t6%'"));
		}

		[Fact]
		public void SubscriptionsAreCreatedListedEditedAndDeleted()
		{
			var s = new Setup("t6_subs");
			var b = s.LogIn();
			b.Get(Sub + "Manage.aspx");
			b.Post("btnCreate");
			// The create page shows the user's address.
			Assert.Contains(s.Mail, b.Html);
			// Changing ddlType to W posts back so the weekday field is shown.
			b.PostBack("ddlType", "", "ddlType", "W");
			b.Post("btnOk", "txbDescription", "weekly", "ddlWeekday", "3", "ddlHour", "14", "txbChangesMax", "2");
			Assert.Equal(Sub + "Manage.aspx", b.Path);
			// The new row has weekday 3, hour 14, ChangesMax 2 and a count of 0.
			Assert.Equal("W 3 14 2 0", s.Row("select concat_ws(' ', Type, Weekday, Hour, ChangesMax, ChangesCount) from scSubscription where UserId = @p0"));
			b.Post("btnUpdate");
			// Update with no subscription selected is refused.
			Assert.Equal("Select subscription first.", Err(b.Html));
			// Link finds the Select postback in the row showing weekly.
			b.PostBack(Link(b.Html, ">weekly<", "Select"));
			b.Post("btnUpdate");
			Assert.Contains("<option selected=\"selected\" value=\"3\">Wednesday</option>", b.Html);
			b.PostBack("ddlType", "", "ddlType", "D");
			b.Post("btnOk", "txbDescription", "daily", "ddlHour", "9", "txbChangesCount", "1");
			Assert.Equal(Sub + "Manage.aspx", b.Path);
			// The daily type leaves Weekday null, which concat_ws skips, so the row reads "daily D
			// 9 2 1" with ChangesMax still 2.
			Assert.Equal("daily D 9 2 1", s.Row("select concat_ws(' ', Description, Type, Weekday, Hour, ChangesMax, ChangesCount) from scSubscription where UserId = @p0"));
			b.PostBack(Link(b.Html, ">daily<", "Select"));
			b.Post("btnDelete");
			Assert.DoesNotContain(">daily<", b.Html);
			Assert.Equal("0", s.Row("select count(*) from scSubscription where UserId = @p0"));
			s.Subscription("first", "I", null, 1, 0);
			s.Subscription("second", "I", null, 1, 0);
			b.Get(Sub + "Manage.aspx");
			b.PostBack(Link(b.Html, ">first<", "Select"));
			b.Post("btnDelete");
			// The second delete finds no selection, so only "second" remains.
			b.Post("btnDelete");
			Assert.Equal("Select subscription first.", Err(b.Html));
			Assert.Equal("second", s.Row("select group_concat(Description) from scSubscription where UserId = @p0"));
		}

		[Fact]
		public void FilesTickedOnTheMainScreenAreAddedToAndRemovedFromASubscription()
		{
			var s = new Setup("t6_subfiles");
			int id = s.Subscription("mine", "I", null, 1, 0);
			// Empties the subscription so that GetLatest shows its no-files message.
			Db.Scalar("delete from scSubscriptionFile where SubscriptionId = @p0", id);
			var b = s.LogIn();
			b.Get(Sub + "GetLatest.aspx?SubscriptionId=" + id);
			Assert.Equal("Subsciption has no files defined.", Err(b.Html));
			b.Get(UI + "scMainFull.aspx");
			b.Post("ucMain$btnMenu", "ucMain$hFileSel", s.A + ",", "ucMain$Menu$hMenuCommand", "SubscriptionAddFiles");
			Assert.Equal(Sub + "SubscribeFiles.aspx", b.Path);
			// Select stays disabled until a subscription is picked.
			Assert.Contains("disabled=\"disabled\" id=\"btnSelect\"", b.Html);
			b.PostBack("ddlSubscriptions", "", "ddlSubscriptions", id.ToString());
			b.Post("btnSelect");
			b.Post("btnOk");
			Assert.Equal(UI + "scMainFull.aspx", b.Path);
			Assert.Equal(s.A.ToString(), s.Row("select group_concat(f.FileId) from scSubscriptionFile f join scSubscription s on s.IdSubscription = f.SubscriptionId where s.UserId = @p0"));
			b.Get(Sub + "SubscribeFiles.aspx?FileList=" + s.B);
			b.PostBack("ddlSubscriptions", "", "ddlSubscriptions", id.ToString());
			b.Post("btnSelect");
			// Removes \a.txt from the list before OK, leaving only b.
			b.PostBack(Link(b.Html, @"\a.txt", "Remove"));
			b.Post("btnOk");
			Assert.Equal(s.B.ToString(), s.Row("select group_concat(f.FileId) from scSubscriptionFile f join scSubscription s on s.IdSubscription = f.SubscriptionId where s.UserId = @p0"));
			// Adds 800 files beside \a.txt, sets DataFileId where it is missing and subscribes
			// them, so the subscription holds b plus 800, 801 files.
			Db.Scalar(@"insert into scFile(FolderId, Name, FileStatusId, LatestRevisionId) select f.FolderId, concat('m', q.seq, '.txt'), f.FileStatusId, f.LatestRevisionId
				from seq_1_to_800 q join scFile f on f.IdFile = @p0; update scFile set DataFileId = IdFile where DataFileId is null;
				insert into scSubscriptionFile select @p1, f.IdFile from scFile f join scFile a on a.FolderId = f.FolderId where a.IdFile = @p0 and f.Name like 'm%.txt'", s.A, id);
			b.Get(Sub + "GetLatest.aspx?SubscriptionId=" + id);
			Assert.Equal(801, Regex.Matches(b.Html, "class=\"f\" value=").Count);
			string many = s.Row("select group_concat(f.IdFile) from scFile f join scFolder fo on fo.IdFolder = f.FolderId where fo.ProjectId = (select ProjectId from atUserRole where UserId = @p0) and f.Name like 'm%.txt'");
			b.Get(UI + "scMainFull.aspx");
			// Ticks all 800 on the main screen; the subscribe page lists each by relative path.
			b.Post("ucMain$btnMenu", "ucMain$hFileSel", many + ",", "ucMain$Menu$hMenuCommand", "SubscriptionAddFiles");
			Assert.Equal(800, Regex.Matches(b.Html, @"<td>\\m\d+\.txt</td>").Count);
		}

		[Fact]
		public void TheSchedulerMailsASubscriptionAtItsThresholdWithTheGetLatestLinkAndNotOneBelowIt()
		{
			var s = new Setup("t6_engine");
			// "due" has reached its ChangesMax and carries the site URL for the link; "below" is
			// one change short.
			int due = s.Subscription("t6 b due", "I", null, 2, 2, "127.0.0.1:8080/ProjectTracking");
			s.Subscription("t6 a below", "I", null, 2, 1);
			var b = s.LogIn();
			RunScheduler(b, s, 1);
			Assert.Equal("Source Control subscription: t6 b due", s.Mails);
			// The mailed subscription's counter is reset to 0 and the other keeps 1.
			Assert.Equal("t6 a below 1,t6 b due 0", s.Row("select group_concat(Description, ' ', ChangesCount order by Description) from scSubscription where UserId = @p0"));
			// Takes the path after the site address in the mail body.
			string link = Regex.Match(s.Row("select Body from ctEmailOutbox e join ctUser u on u.Email = e.Recipient where u.IdUser = @p0"), "http://127.0.0.1:8080/ProjectTracking(\\S+)").Groups[1].Value;
			Assert.Equal(Sub + "GetLatest.aspx?SubscriptionId=" + due, link);
			var mail = new Browser();
			mail.Get(link);
			// Without a session the link leads to the login page; logging in with the link as
			// return address opens GetLatest listing file A under the working folder.
			Assert.EndsWith("/Authentication/Login.aspx", mail.Path);
			mail.LogIn(s.Name, "pw", link);
			Assert.Contains("class=\"root\">" + s.Dir + "</span>", mail.Html);
			Assert.Contains("class=\"f\" value=\"" + s.A + @"?\a.txt?" + s.Dir + @"\a.txt?", mail.Html);
		}

		[Fact]
		public void ADailySubscriptionIsDueAtItsHourOnly()
		{
			var s = new Setup("t6_daily");
			int hour = DateTime.Now.Hour;
			s.Subscription("t6 now", "D", hour, 1, 1);
			// Both are at their threshold and only the hour differs; (hour + 1) % 24 turns 23 into
			// 0.
			s.Subscription("t6 later", "D", (hour + 1) % 24, 1, 1);
			RunScheduler(s.LogIn(), s, 1);
			Assert.Equal("Source Control subscription: t6 now", s.Mails);
		}

		[Fact]
		public void ChangingThePasswordLetsOnlyTheNewOneLogIn()
		{
			var s = new Setup("t6_pwd");
			var b = s.LogIn();
			b.Get(UI + "Configure/Main.aspx");
			b.Get(UI + "User/ChangePassword.aspx");
			b.Post("btnOk", "tbOldPassword", "pw", "tbNewPassword", "new", "tbNewPasswordConfirm", "new");
			// Success returns to the configuration hub; afterwards the old password ends on the
			// login page and only the new one reaches Default.aspx.
			Assert.Equal(UI + "Configure/Main.aspx", b.Path);
			Assert.EndsWith("/Authentication/Login.aspx", s.LogIn("pw").Path);
			Assert.EndsWith("/Default.aspx", s.LogIn("new").Path);
		}

		[Fact]
		public void AWrongOldPasswordIsRefused()
		{
			var s = new Setup("t6_badpwd");
			var b = s.LogIn();
			b.Get(UI + "User/ChangePassword.aspx");
			b.Post("btnOk", "tbOldPassword", "wrong", "tbNewPassword", "new", "tbNewPasswordConfirm", "new");
			Assert.Equal("Invalid password.", Err(b.Html));
			// The stored password is still the MD5 of pw.
			Assert.Equal(Db.Md5("pw"), s.Row("select Password from ctUser where IdUser = @p0"));
		}
	}
}
