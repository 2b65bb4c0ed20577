/*
 * Drives the Authentication pages and the toolbar through Browser against the running site, and
 * checks each result both in the returned HTML and in the database rows read through Db and Row.
 * Tests that need data add their own rows, named with a t3_ prefix, after deleting any row of that
 * name left by an earlier run. Tests that change shared rows, such as role 6's description, set
 * them back. The trial licence has only one seat, so each new log-in from another browser logs off
 * the browser that logged in last. A test that needs an earlier browser again must log it in anew.
 * Grid rows are acted on through the __doPostBack targets that Link and EditBox find in the page.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static ProjectTracking.Tests.Site;

namespace ProjectTracking.Tests
{
	/// <summary>The Authentication pages (users, roles, rights, projects) and the toolbar.</summary>
	public class AdministrationTests
	{
		/// <summary>
		/// These paths are relative to the application path, because Browser.Get prepends Root;
		/// Users is therefore /Authentication/User/Management.aspx.
		/// </summary>
		const string A = "/Authentication/", Users = A + "User/Management.aspx";

		/// <summary>
		/// Each call returns a new browser, so whichever browser logged in before it is logged off.
		/// </summary>
		static Browser Admin() => LogIn("admin", "admin");

		/// <summary>Logs the user in, which logs off whoever logged in before him (the trial's one seat).</summary>
		static bool CanLogIn(string user, string password) => LogIn(user, password).Path == "/Default.aspx";

		/// <summary>
		/// This finds the form field name of the edit box in the grid row that is in edit mode. It
		/// returns "" when no row is being edited. Callers pass the name as a field to PostBack to
		/// set the description that an Update saves.
		/// </summary>
		static string EditBox(string html) => Regex.Match(html, "name=\"([^\"]*txtDescription)\"").Groups[1].Value;

		[Fact]
		public void UserListSelectsAUserForUpdate()
		{
			int id = Db.AddUser("t3_listed");
			var b = Admin();
			b.Get(Users);
			// Nothing is selected yet, so the page must refuse the update and stay where it is.
			b.Post("btnUpdate");
			Assert.Contains("Select user first.", b.Html);
			b.PostBack(Link(b.Html, ">t3_listed<", "Select"));
			b.Post("btnUpdate");
			// Path drops the query string, so the comparison uses PathAndQuery, which keeps the
			// application prefix; that is why Browser.App is prepended.
			Assert.Equal(Browser.App + A + "User/Update.aspx?UserId=" + id, b.Url.PathAndQuery);
		}

		[Fact]
		public void CreateUserIsRefusedWhileTheTrialSeatIsTaken()
		{
			// The trial's one seat is the admin's own: User/Create counts him and adds no one.
			Db.Scalar("delete from ctUser where UserName = 't3_created'");
			var b = Admin();
			b.Get(Users);
			b.Post("btnCreate");
			// Ticks chkExpires and raises its server event, as AutoPostBack does, before the form
			// with the date selectors is sent.
			b.PostBack("chkExpires", "", "chkExpires", "on");
			b.Post("btnOk", "txbUsername", "t3_created", "txbPassword1", "s3cret", "txbPassword2", "s3cret", "txbFirstname", "Ann",
				"txbLastname", "Lee", "txbTitle", "Tester", "ddlTimeZone", "5.50", "txbIPAddress", "10.1.2.3", "txbEmail", "ann@x.org",
				"chkSendCredentials", "on", "DateTimeSelector1$ddlDay", "15", "DateTimeSelector1$ddlMonth", "3", "DateTimeSelector1$ddlYear", "2035");
			Assert.Contains("Maximum number of users reached. You can't add more users.", b.Html);
			// Row turns the count into text, so "0" shows that no row was inserted despite the
			// full form.
			Assert.Equal("0", Row("select count(*) from ctUser where UserName = @p0", "t3_created"));
		}

		[Fact]
		public void UpdateUserSavesTheFormAndResetPasswordRefusesAnUnknownUser()
		{
			int id = Db.AddUser("t3_updated");
			var b = Admin();
			b.Get(A + "User/Update.aspx?UserId=" + id);
			Assert.Contains("value=\"t3_updated\"", b.Html);
			// Fields that are not given here keep the values that Fields() read off the loaded
			// page, such as the user name.
			b.Post("btnOk", "txbFirstname", "Bob", "txbTitle", "Boss", "ddlTimeZone", "-3.50", "txbEmail", "bob@x.org", "chkSendCredentials", "on");
			// concat_ws joins the columns with '|'. The trailing 1 is SendCredentials, set by the
			// ticked box.
			Assert.Equal("Bob|Boss|-3.50|bob@x.org|1", Row("select concat_ws('|', FirstName, Title, TimeZone, Email, SendCredentials) from ctUser where IdUser = @p0", id));
			b.Get(A + "User/Update.aspx?UserId=" + id);
			Assert.Matches("selected=\"selected\" value=\"-3.50\"", b.Html);
			// The id 999999 is taken to belong to no user.
			b.Get(A + "User/ResetPassword.aspx?UserId=999999");
			Assert.Contains("Invalid User.", b.Html);
			Assert.Matches("name=\"btnOk\"[^>]*disabled", b.Html);
		}

		[Fact]
		public void PasswordResetLetsTheUserInWithTheNewPasswordOnly()
		{
			Db.AddUser("t3_reset");
			var b = Admin();
			b.Get(Users);
			b.PostBack(Link(b.Html, ">t3_reset<", "Select"));
			b.Post("btnResetPassword");
			Assert.Contains("New password for user t3_reset", b.Html);
			b.Post("btnOk", "txbPassword1", "n3w", "txbPassword2", "n3w");
			// A saved reset returns to the user list.
			Assert.Equal(Users, b.Path);
			// CanLogIn uses a new browser each time. The old password "pw" that AddUser set must
			// now fail.
			Assert.False(CanLogIn("t3_reset", "pw"));
			Assert.True(CanLogIn("t3_reset", "n3w"));
		}

		[Fact]
		public void UserPagesRefuseAFormPostedAfterTheRoleIsTakenAway()
		{
			// A user management administrator opens the user pages; his global roles are taken away and he logs in
			// again (the session's roles are read at log-in); the forms he then sends are refused as their first load is.
			int target = Db.AddUser("t3_target"), former = Db.AddUser("t3_former");
			Db.Scalar("delete from ctUser where UserName = 't3_made'");
			// Gives the former user global roles 8 and 12, which the page visits below rely on.
			Db.Scalar("insert into atUserGlobalRole(UserId, RoleId) values(@p0, 8), (@p0, 12)", former);
			var u = LogIn("t3_former", "pw");
			// ToArray runs every page load now, while the roles are still held. A deferred Select
			// would load the pages only after the roles were removed.
			var forms = new[] { "User/ResetPassword.aspx?UserId=" + target, "User/Update.aspx?UserId=" + target, "User/Create.aspx", "User/Management.aspx" }
				.Select(page =>
				{
					u.Get(A + page);
					// Selecting the target makes the later btnActivation post act on him.
					if (page == "User/Management.aspx") u.PostBack(Link(u.Html, ">t3_target<", "Select"));
					return Tuple.Create(u.Html, u.Url);
				}).ToArray();
			Db.Scalar("delete from atUserGlobalRole where UserId = @p0", former);
			// Same browser, so TakeTheSeat logs no one off; the new log-in reads the now empty
			// roles into the session.
			u.LogIn("t3_former", "pw");
			// Each entry pairs with the page of the same index in forms: the button first, then
			// name/value pairs.
			var posts = new[] {
				new[] { "btnOk", "txbPassword1", "n3w", "txbPassword2", "n3w" },
				new[] { "btnOk", "txbFirstname", "Changed" },
				new[] { "btnOk", "txbUsername", "t3_made", "txbPassword1", "n3w", "txbPassword2", "n3w", "txbFirstname", "Ann", "txbLastname", "Lee" },
				new[] { "btnActivation" } };
			for (int i = 0; i < posts.Length; i++)
			{
				// Restoring the saved page makes Post send that page's hidden fields to its form
				// action, as a browser left open would.
				u.Html = forms[i].Item1;
				u.Url = forms[i].Item2;
				u.Post(posts[i][0], posts[i].Skip(1).ToArray());
				Assert.Equal(A + "Common/NotAllowed.aspx", u.Path);
			}
			// The password is still the hash of "pw", FirstName is still AddUser's "Test" and the
			// user is still active. Active + 0 makes MySQL return the flag as a number.
			Assert.Equal(Db.Md5("pw") + "|Test|1", Row("select concat_ws('|', Password, FirstName, Active + 0) from ctUser where IdUser = @p0", target));
			Assert.Equal("0", Row("select count(*) from ctUser where UserName = 't3_made'"));
		}

		[Fact]
		public void ExpireAndDeactivateFromTheListAreEnforcedAtLogIn()
		{
			int id = Db.AddUser("t3_switched");
			// Each CanLogIn logs the admin off: he logs in again and selects the user in the list.
			Browser Selected()
			{
				var b = Admin();
				b.Get(Users);
				b.PostBack(Link(b.Html, ">t3_switched<", "Select"));
				return b;
			}
			// btnActivation toggles the flag: this first post deactivates the user and the second
			// post below reactivates him.
			Selected().Post("btnActivation");
			Assert.Equal("0", Row("select Active + 0 from ctUser where IdUser = @p0", id));
			Assert.False(CanLogIn("t3_switched", "pw"));
			Selected().Post("btnActivation");
			Assert.Equal("1", Row("select Active + 0 from ctUser where IdUser = @p0", id));
			Assert.True(CanLogIn("t3_switched", "pw"));
			Selected().Post("btnExpired");
			// The comparison yields 1 once the expiry date is now or earlier.
			Assert.Equal("1", Row("select Expires <= now() from ctUser where IdUser = @p0", id));
			Assert.False(CanLogIn("t3_switched", "pw"));
		}

		[Fact]
		public void RolesAreAddedRenamedAndDeletedButNotWhileInUse()
		{
			// Removes the roles that earlier runs of this test created.
			Db.Scalar("delete from atRole where Description like 't3_role%'");
			int user = Db.AddUser("t3_holder");
			var b = Admin();
			b.Get(A + "Roles/Management.aspx");
			b.Post("Roles1$btnAdd");
			// Link with the text "txtDescription" matches the new row, because only a row in edit
			// mode holds that box; deleting it must not raise an error.
			b.PostBack(Link(b.Html, "txtDescription", "Delete"));
			Assert.DoesNotContain("Unexpected error", b.Html);
			Assert.DoesNotContain("txtDescription", b.Html);
			// A new row left for another role's edit is not saved with that role.
			string roles = Row("select count(*) from atRole");
			b.Post("Roles1$btnAdd");
			b.PostBack(Link(b.Html, ">Tester<", "Edit"));
			b.PostBack(Link(b.Html, "txtDescription", "Update"));
			Assert.Equal(roles, Row("select count(*) from atRole"));
			b.Post("Roles1$btnAdd");
			// The empty argument is followed by the edit box's name and its new value, so the
			// Update saves "t3_role".
			b.PostBack(Link(b.Html, "txtDescription", "Update"), "", EditBox(b.Html), "t3_role");
			Assert.Contains(">t3_role<", b.Html);
			b.PostBack(Link(b.Html, ">t3_role<", "Edit"));
			b.PostBack(Link(b.Html, "txtDescription", "Update"), "", EditBox(b.Html), "t3_role2");
			Assert.Contains(">t3_role2<", b.Html);
			int role = Convert.ToInt32(Db.Scalar("select IdRole from atRole where Description = 't3_role2'"));
			// ProjectId 0 is used for this assignment; any use of the role is enough to block
			// deletion.
			Db.Scalar("insert into atUserRole(UserId, ProjectId, RoleId) values(@p0, 0, @p1)", user, role);
			b.PostBack(Link(b.Html, ">t3_role2<", "Delete"));
			Assert.Contains("Selected role is being used by at least one user. Only unused roles can be deleted", b.Html);
			Db.Scalar("delete from atUserRole where RoleId = @p0", role);
			// The page is reloaded after the usage is removed directly in the database, before the
			// delete is tried again.
			b.Get(A + "Roles/Management.aspx");
			b.PostBack(Link(b.Html, ">t3_role2<", "Delete"));
			Assert.DoesNotContain(">t3_role2<", b.Html);
			// Scalar returns null when the query finds no row.
			Assert.Null(Db.Scalar("select IdRole from atRole where IdRole = @p0", role));
			b.PostBack(Link(b.Html, ">Tester<", "Edit"));
			b.PostBack(Link(b.Html, "txtDescription", "Update"), "", EditBox(b.Html), "t3_role3");
			// The test takes the "Tester" row to be IdRole 6 and restores its description right
			// after.
			Assert.Equal("t3_role3", Db.Scalar("select Description from atRole where IdRole = 6"));
			Db.Scalar("update atRole set Description = 'Tester' where IdRole = 6");
			// The page sent in a new session (the admin logs in again after his session ended) reads the roles anew.
			string page = b.Get(A + "Roles/Management.aspx");
			Uri url = b.Url;
			// Logging in c ends b's seat. c then posts b's saved page with c's own cookies, that
			// is, in a new session.
			var c = Admin();
			c.Html = page;
			c.Url = url;
			c.PostBack(Link(c.Html, ">Tester<", "Edit"));
			c.PostBack(Link(c.Html, "txtDescription", "Update"), "", EditBox(c.Html), "t3_role4");
			Assert.Equal("t3_role4", Db.Scalar("select Description from atRole where IdRole = 6"));
			Db.Scalar("update atRole set Description = 'Tester' where IdRole = 6");
		}

		[Fact]
		public void RolesAssignmentGivesProjectAndGlobalRolesWithoutWhichPagesAreRefused()
		{
			int user = Db.AddUser("t3_assignee"), project = Db.AddProject("t3_assigned");
			var u = LogIn("t3_assignee", "pw");
			foreach (var page in new[] { "User/Management", "User/Create", "User/Update", "User/ResetPassword", "Roles/Management", "Roles/Assignment",
				"Rights/Management", "Rights/Assignment", "Project/ProjectList", "Project/Create", "Project/Update" })
			{
				// Every page is requested before any role is given, so each one must send the user
				// to NotAllowed.
				u.Get(A + page + ".aspx");
				Assert.Equal(A + "Common/NotAllowed.aspx", u.Path);
			}
			var b = Admin();
			b.Get(A + "Roles/Assignment.aspx");
			Assert.Contains("function OnCheckAll(", b.Html);
			// In the markup, &#39; is the HTML-encoded single quote around the arguments.
			Assert.Contains("onclick=\"UpdateCheckAll(&#39;CheckAllGlobal&#39;, &#39;cblGlobalRoles&#39;)\"", b.Html);
			// Raises ddlUser's AutoPostBack with the assignee chosen; ddlProject's event below
			// then loads the boxes for the project.
			b.PostBack("ddlUser", "", "ddlUser", user.ToString());
			b.PostBack("ddlProject", "", "ddlProject", project.ToString());
			// Box finds each check box by its label text. The assertions below expect Developer as
			// role 1 in the project and Project management as global role 9.
			b.Post("btnUpdate", Box(b.Html, "Developer"), "on", Box(b.Html, "Project management"), "on");
			Assert.Equal("1", Row("select group_concat(RoleId) from atUserRole where UserId = @p0 and ProjectId = @p1", user, project));
			Assert.Equal("9", Row("select group_concat(RoleId) from atUserGlobalRole where UserId = @p0", user));
			// Logging in again reads the new roles; the return URL lands directly on the project
			// list. This log-in also logs b off.
			u.LogIn("t3_assignee", "pw", A + "Project/ProjectList.aspx");
			Assert.Contains(">t3_assigned<", u.Html);
		}

		[Fact]
		public void RightDescriptionsAreEditedInTheList()
		{
			// insert ignore keeps the row from an earlier run; the update resets its description
			// either way.
			Db.Scalar("insert ignore into atRight(Name) values('t3_described'); update atRight set Description = 'before' where Name = 't3_described'");
			var b = Admin();
			b.Get(A + "Rights/Management.aspx");
			b.PostBack(Link(b.Html, ">t3_described<", "Edit"));
			b.PostBack(Link(b.Html, "txtDescription", "Update"), "", EditBox(b.Html), "t3 after");
			Assert.Contains(">t3 after<", b.Html);
			Assert.Equal("t3 after", Row("select Description from atRight where Name = @p0", "t3_described"));
			// The longest description stored is edited and updated unchanged, which checks that
			// the edit box returns it in full.
			string longest = Row("select Description from atRight order by char_length(Description) desc limit 1");
			b.PostBack(Link(b.Html, ">" + longest + "<", "Edit"));
			b.PostBack(Link(b.Html, "txtDescription", "Update"));
			// Exactly one right must still carry the long description after the round trip.
			Assert.Equal(1, Convert.ToInt32(Db.Scalar("select count(*) from atRight where Description = @p0", longest)));
			// The edit sent in a new session (the admin logs in again after his session ended) is saved.
			string page = b.PostBack(Link(b.Html, ">t3 after<", "Edit"));
			Uri url = b.Url;
			var c = Admin();
			c.Html = page;
			c.Url = url;
			c.PostBack(Link(c.Html, "txtDescription", "Update"), "", EditBox(c.Html), "t3 again");
			Assert.Equal("t3 again", Row("select Description from atRight where Name = @p0", "t3_described"));
		}

		[Fact]
		public void RightsChosenForARoleTakeEffectOnTheNextRequest()
		{
			const string page = "/SourceControl/UI/Configure/Main.aspx";
			// The multi-table delete removes a leftover role from an earlier run together with its
			// role-right rows.
			Db.Scalar("delete rr, r from atRole r left join atRoleRight rr on rr.RoleId = r.IdRole where r.Description = 't3_rightsrole'");
			// Both statements run in one batch, so Scalar returns the new role's id.
			int role = Convert.ToInt32(Db.Scalar("insert into atRole(Description) values('t3_rightsrole'); select last_insert_id()"));
			int user = Db.AddUser("t3_righted");
			int project = Db.AddScProject("t3_rights");
			Db.Scalar("insert into atUserRole(UserId, ProjectId, RoleId) values(@p0, @p1, @p2)", user, project, role);
			var u = LogIn("t3_righted", "pw");
			u.Get(page);
			// The role has no rights yet, so the page is refused.
			Assert.Equal(A + "Common/NotAllowed.aspx", u.Path);
			var b = Admin();
			b.Get(A + "Rights/Assignment.aspx");
			b.PostBack("ddlRoles", "", "ddlRoles", role.ToString());
			// The list shows each right by its Name (its Description is edited on Rights/Management).
			b.Post("btnUpdate", Box(b.Html, @"UI\Configure\Main.aspx"), "on");
			Assert.DoesNotContain("Unexpected error", b.Html);
			// group_concat yields exactly this one name, so the role holds only the right that was
			// ticked.
			Assert.Equal(@"UI\Configure\Main.aspx", Row("select group_concat(r.Name) from atRoleRight rr join atRight r on r.IdRight = rr.RightId where rr.RoleId = @p0", role));
			b.PostBack("ddlRoles", "", "ddlRoles", role.ToString());
			// Choosing the role again must render that box as checked; Regex.Escape keeps the
			// backslashes literal.
			Assert.Matches("checked=\"checked\" */><label[^>]*>" + Regex.Escape(@"UI\Configure\Main.aspx") + "<", b.Html);
			// The admin's log-in logged u off: u logs in again.
			u.LogIn("t3_righted", "pw");
			u.Get(page);
			Assert.Equal(page, u.Path);
		}

		[Fact]
		public void UpdateProjectSavesNameDescriptionAndActive()
		{
			Db.Scalar("delete from ctProject where Name = 't3_renamed'");
			int id = Db.AddProject("t3_project");
			var b = Admin();
			b.Get(A + "Project/Update.aspx?ProjectId=" + id);
			Assert.Contains("value=\"t3_project\"", b.Html);
			// A null value removes chkActive from the form, as an unticked box is not sent; Active
			// must become 0.
			b.Post("btnOk", "tbName", "t3_renamed", "tbDescription", "renamed", "chkActive", null);
			Assert.Equal("t3_renamed|renamed|0", Row("select concat_ws('|', Name, Description, Active) from ctProject where IdProject = @p0", id));
		}

		[Fact]
		public void ProjectListLinksEachProjectAndCreatesOne()
		{
			Db.Scalar("delete from ctProject where Name = 't3_new'");
			int listed = Db.AddProject("t3_inlist");
			var b = Admin();
			b.Get(A + "Project/ProjectList.aspx");
			Assert.Contains("href=\"Update.aspx?ProjectId=" + listed + "\">t3_inlist<", b.Html);
			// A menu command is raised by setting the hidden hMenuCommand field and posting back
			// btnMenu.
			b.PostBack("Header1$Toolbar1$btnMenu", "", "Header1$Toolbar1$Menu$hMenuCommand", "ProjectCreate");
			Assert.Equal(A + "Project/Create.aspx", b.Path);
			b.Post("btnOk", "tbName", "t3_new", "tbDescription", "made by a test");
			Assert.Equal(A + "Project/ProjectList.aspx", b.Path);
			int id = Convert.ToInt32(Db.Scalar("select IdProject from ctProject where Name = 't3_new'"));
			Assert.Contains("href=\"Update.aspx?ProjectId=" + id + "\">t3_new<", b.Html);
			// The new project is expected to be active and to record 1 in CreatedBy.
			Assert.Equal("made by a test|1|1", Row("select concat_ws('|', Description, Active, CreatedBy) from ctProject where IdProject = @p0", id));
		}

		[Fact]
		public void ToolbarAndMenuLeadToTheirPages()
		{
			// Command=target: a page under ~/Authentication/, or the root of a module, whose pages may send the user further on.
			var commands = ("UserCreate=User/Create UserManage=User/Management ProjectCreate=Project/Create ProjectManage=Project/ProjectList "
				+ "RolesManagement=Roles/Management RolesAssignment=Roles/Assignment RightsManagement=Rights/Management RightsAssignment=Rights/Assignment "
				+ "ChangePassword=/SourceControl/ SourceControl=/SourceControl/ TaskControl=/TaskControl/ HomePage=/ LogOff=LogIn").Split(' ').Select(c => c.Split('=')).ToArray();
			// Each toolbar image maps to the menu command whose target it must reach.
			var images = "Users=UserManage Projects=ProjectManage Roles=RolesAssignment Rights=RightsAssignment SourceControl=SourceControl TaskControl=TaskControl Home=HomePage"
				.Split(' ').Select(c => c.Split('=')).ToArray();
			var b = Admin();
			// For example, "/SourceControl/" only has to start the path, because the module may
			// redirect further. "HomePage" must be exactly "/". "User/Create" must be exactly
			// /Authentication/User/Create.aspx.
			Action<string> at = command =>
			{
				string target = commands.First(c => c[0] == command)[1];
				if (target.Length > 1 && target[0] == '/') Assert.StartsWith(target, b.Path);
				else Assert.Equal(target == "/" ? target : A + target + ".aspx", b.Path);
			};
			b.Get(A);
			Assert.Contains("Header1_lnkLogOff", b.Html);
			// Each menu item sets its command into a hidden value and then posts btnMenu; the
			// regex collects those command names.
			var shown = Regex.Matches(b.Html, "value='(\\w+)';javascript:__doPostBack\\('Header1\\$Toolbar1\\$btnMenu").Cast<Match>().Select(m => m.Groups[1].Value);
			// Sorting both lists makes the check mean that every command is shown and no other.
			Assert.Equal(commands.Select(c => c[0]).OrderBy(c => c), shown.OrderBy(c => c));
			foreach (var image in images)
			{
				b.Get(A);
				// An image button posts its click coordinates as name.x and name.y. The button is
				// null because its value is not read from the page.
				b.Post(null, "Header1$Toolbar1$img" + image[0] + ".x", "1", "Header1$Toolbar1$img" + image[0] + ".y", "1");
				at(image[1]);
			}
			foreach (var command in commands)
			{
				// LogOff is the last command in the list, so every earlier iteration still has a
				// session when it reloads the page.
				b.Get(A);
				b.PostBack("Header1$Toolbar1$btnMenu", "", "Header1$Toolbar1$Menu$hMenuCommand", command[0]);
				at(command[0]);
			}
		}

		[Fact]
		public void CancelAndBackReturnToThePreviousPage()
		{
			var b = Admin();
			b.Get(A + "Project/ProjectList.aspx");
			b.PostBack("Header1$Toolbar1$btnMenu", "", "Header1$Toolbar1$Menu$hMenuCommand", "ProjectCreate");
			Assert.Equal(A + "Project/Create.aspx", b.Path);
			b.Post("btnCancel");
			Assert.Equal(A + "Project/ProjectList.aspx", b.Path);
			// Back on the project list goes to /Default.aspx.
			b.Post("btnBack");
			Assert.Equal("/Default.aspx", b.Path);
		}

		[Fact]
		public void BackOnTheFirstPageOfASessionLeadsHome()
		{
			var b = new Browser();
			b.LogIn("admin", "admin", A + "Project/ProjectList.aspx");
			Assert.Equal(A + "Project/ProjectList.aspx", b.Path);
			b.Post("btnBack");
			// The browser's first page of the session has nothing to go back to, so Back leads to
			// the site root. The header check below shows the user is still logged in.
			Assert.Equal("/", b.Path);
			Assert.Contains("Header1_lnkLogOff", b.Html);
		}

		[Fact]
		public void AFailedSeatRefreshShowsTheErrorPage()
		{
			var b = Admin();
			// Renaming the seat table makes the next request's seat refresh fail.
			Db.Scalar("rename table ctActiveUsers to ctActiveUsersGone");
			try
			{
				b.Get("/Default.aspx");
			}
			finally
			{
				// finally restores the table even when Get throws, so later tests find it.
				Db.Scalar("rename table ctActiveUsersGone to ctActiveUsers");
			}
			Assert.Equal(A + "Common/Error.aspx", b.Path);
			// The database error text is shown on the error page.
			Assert.Contains("ctactiveusers' doesn't exist", b.Html);
		}

		[Fact]
		public void DuplicateUserAndProjectNamesAreRefused()
		{
			const string Taken = "This username is already taken. Try different one.", NotUnique = "Project name must be unique. Try different one.";
			int user = Db.AddUser("t3_dupuser"), project = Db.AddProject("t3_dupproject");
			Db.AddProject("t3_dupother");
			var b = Admin();
			b.Get(A + "User/Update.aspx?UserId=" + user);
			// Renaming the user to the existing "admin" must be refused.
			b.Post("btnOk", "txbUsername", "admin");
			Assert.Contains(Taken, b.Html);
			b.Get(A + "Project/Create.aspx");
			b.Post("btnOk", "tbName", "t3_dupother");
			Assert.Contains(NotUnique, b.Html);
			b.Get(A + "Project/Update.aspx?ProjectId=" + project);
			// Renaming a project to another project's name is refused as creation is.
			b.Post("btnOk", "tbName", "t3_dupother");
			Assert.Contains(NotUnique, b.Html);
		}
	}
}
