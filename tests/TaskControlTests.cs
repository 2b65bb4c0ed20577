/*
 * Drives the TaskControl pages through one Browser session per user and checks both the rendered
 * HTML and the database rows the pages write. Each test builds its own project with NewTeam, whose
 * name also prefixes its users, so tests do not see each other's tasks. Tasks, assignments and
 * time sheets are inserted directly, and the pages are then posted the way their forms would be.
 * The pages write mail and notification rows on threads of their own, so Mail and Poll retry their
 * query until a value appears. Apply posts the navigator filter and Ids reads back the task ids in
 * the order shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static ProjectTracking.Tests.Site;

namespace ProjectTracking.Tests
{
	/// <summary>The TaskControl pages (navigator, tasks, attachments, comments, time sheet).</summary>
	public class TaskControlTests
	{
		const string T = "/TaskControl/", Nav = T + "Navigator/TaskNavigator.aspx";

		/// <summary>A project of the test's own (category General) with a project manager (role 3) and a developer (role 1).</summary>
		class Team { public int Project, Category, Pm, Dev; public string Name; }

		static Team NewTeam(string name)
		{
			// Clears tasks that an earlier run left in a project of this name, so task lookups and
			// code numbering start from none.
			Db.Scalar(@"delete t from tmTask t join tmCategory c on c.IdCategory = t.CategoryId join ctProject p on p.IdProject = c.ProjectId
				where p.Name = @p0", name);
			var team = new Team { Name = name, Project = Db.AddProject(name) };
			// Reads the category the new project comes with; tests file their tasks under it.
			team.Category = Convert.ToInt32(Db.Scalar("select IdCategory from tmCategory where ProjectId = @p0", team.Project));
			// User names are the project name plus _pm or _dev, which is how LogIn and Box find
			// them later.
			team.Pm = User(name + "_pm", team.Project, 3);
			team.Dev = User(name + "_dev", team.Project, 1);
			return team;
		}

		/// <summary>A user with password "pw", e-mail name@x.org (no mail queued for it yet) and a role in the project.</summary>
		static int User(string name, int project, int role)
		{
			int id = Db.AddUser(name);
			// The outbox is cleared for the address so Mail cannot return a subject queued for the
			// same name in an earlier run.
			Db.Scalar(@"update ctUser set Email = concat(UserName, '@x.org') where IdUser = @p0;
				insert into atUserRole(UserId, ProjectId, RoleId) values(@p0, @p1, @p2); delete from ctEmailOutbox where Recipient = concat(@p3, '@x.org')",
				id, project, role, name);
			return id;
		}

		/// <summary>
		/// The task name is "Task " plus the code, so code N-1 gives "Task N-1"; CreatedOn and
		/// LastUpdate are both now().
		/// </summary>
		static int Task(int category, string code, int createdBy, int type = 1, int status = 1, int priority = 3) => Convert.ToInt32(Db.Scalar(
			@"insert into tmTask(CategoryId, TaskTypeId, TaskStatusId, TaskPriorityId, TaskCode, TaskName, CreatedBy, CreatedOn, LastUpdate)
			values(@p0, @p1, @p2, @p3, @p4, concat('Task ', @p4), @p5, now(), now()); select last_insert_id()", category, type, status, priority, code, createdBy));

		static void Assign(int task, int user) => Db.Scalar("insert into tmTaskAssignment(TaskId, UserId, AssignedOn) values(@p0, @p1, now())", task, user);

		/// <summary>
		/// Each entry is dated now and carries status 2.
		/// </summary>
		static void Sheet(int task, int user, int minutes) => Db.Scalar(
			"insert into tmTaskSheets(TaskId, UserId, TimeSpent, Comment, TaskStatusId, ProgressDate) values(@p0, @p1, @p2, '', 2, now())", task, user, minutes);

		/// <summary>The first value of the query once it has one (the pages queue mail on threads of their own).</summary>
		static string Poll(string sql, params object[] args)
		{
			// Up to 50 tries with a 200 ms sleep after each miss, about ten seconds in all; the
			// sleep sits in the loop's step, so a hit returns at once.
			for (int i = 0; i < 50; i++, Thread.Sleep(200))
			{
				object value = Db.Scalar(sql, args);
				if (value != null) return Convert.ToString(value);
			}
			// Null when nothing arrived in time, which then fails the caller's comparison with the
			// expected text.
			return null;
		}

		/// <summary>
		/// The newest message for the address, by highest IdEmail, is the one returned.
		/// </summary>
		static string Mail(string to) => Poll("select Subject from ctEmailOutbox where Recipient = @p0 order by IdEmail desc limit 1", to);

		/// <summary>The task ids of the navigator's rows, in their order.</summary>
		static int[] Ids(string html) => Regex.Matches(html, @"OnRowSelected\((\d+)\)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();

		/// <summary>Applies the navigator's filter: every field at its default but those given.</summary>
		static int[] Apply(Browser b, params string[] fields)
		{
			// Lists at 0 and view All mean no filter, and every status and priority box is posted
			// as null, unticked. The caller's fields follow, so a test names only what it changes.
			// hselProject is not among the defaults, so a project chosen by an earlier Apply stays
			// in the page's form.
			var all = new List<string> { "hselCategory", "0", "hselUser", "0", "hselTaskType", "0", "hselTaskView", "All" };
			foreach (var box in new[] { "cbPlanning", "cbStarting", "cbInProcess", "cbFinish", "cbHasErrors", "cbBlocker", "cbCritical", "cbMajor", "cbMinor", "cbTrivial" })
				all.AddRange(new[] { box, null });
			all.AddRange(fields);
			b.Post("btnApply", all.ToArray());
			return Ids(b.Html);
		}

		/// <summary>
		/// Takes the first input with exactly that name and returns its value attribute, or an
		/// empty string if either is missing.
		/// </summary>
		static string Value(string html, string name) =>
			Regex.Match(Regex.Match(html, "<input[^>]*name=\"" + Regex.Escape(name) + "\"[^>]*>").Value, "value=\"([^\"]*)\"").Groups[1].Value;

		[Fact]
		public void TaskControlOpensTheNavigatorAndTheToolbarAndMenuMoveOn()
		{
			var team = NewTeam("t8_move");
			var b = LogIn("t8_move_pm");
			// The TaskControl root lands on the navigator.
			b.Get(T);
			Assert.Equal(Nav, b.Path);
			Assert.Contains("Task Navigator", b.Html);
			// Image buttons post their click position as name.x and name.y, which is how the
			// toolbar's create button is pressed.
			b.Post(null, "Header1$Toolbar1$ibCreateTask.x", "1", "Header1$Toolbar1$ibCreateTask.y", "1");
			Assert.Equal(T + "Tasks/Create.aspx", b.Path);
			// The menu works by posting back btnMenu with the chosen command in the hidden
			// hMenuCommand field.
			b.PostBack("Header1$Toolbar1$btnMenu", "", "Header1$Toolbar1$Menu$hMenuCommand", "DailyReport");
			Assert.Equal(T + "Tasks/TaskProgress/TimeSheet.aspx", b.Path);
			b.PostBack("Header1$Toolbar1$btnMenu", "", "Header1$Toolbar1$Menu$hMenuCommand", "TaskNavigator");
			Assert.Equal(Nav, b.Path);
			b.Post(null, "Header1$Toolbar1$ibHomePage.x", "1", "Header1$Toolbar1$ibHomePage.y", "1");
			Assert.Equal("/", b.Path);
		}

		[Fact]
		public void TheNavigatorFiltersSortsAndLaunchesTheChosenAction()
		{
			var team = NewTeam("t8_nav");
			// A second category lets the category filter tell the tasks apart.
			int second = Convert.ToInt32(Db.Scalar("insert into tmCategory(ProjectId, Description) values(@p0, 'Second'); select last_insert_id()", team.Project));
			// The three tasks differ in category, creator, type, status and priority, so each
			// filter below keeps a different subset.
			int a = Task(team.Category, "N-1", team.Pm, type: 1, status: 1, priority: 3);
			int b2 = Task(second, "N-2", team.Dev, type: 2, status: 3, priority: 1);
			int c = Task(team.Category, "N-3", team.Pm, type: 1, status: 4, priority: 5);
			Assign(a, team.Dev);
			// Moving c's last change 60 days back takes it out of the Last30Days view.
			Db.Scalar("update tmTask set LastUpdate = now() - interval 60 day where IdTask = @p0", c);
			var b = LogIn("t8_nav_pm");
			b.Get(Nav);
			// With only the project set, the rows come as b2, a, c, the order of their priority
			// ids 1, 3, 5.
			Assert.Equal(new[] { b2, a, c }, Apply(b, "hselProject", team.Project.ToString()));
			Assert.Equal(new[] { b2 }, Apply(b, "hselCategory", second.ToString()));
			Assert.Equal(new[] { a }, Apply(b, "hselUser", team.Dev.ToString()));
			Assert.Equal(new[] { b2 }, Apply(b, "hselTaskType", "2"));
			// InProcess and Finish match statuses 3 and 4, which gives b2 and c.
			Assert.Equal(new[] { b2, c }, Apply(b, "cbInProcess", "on", "cbFinish", "on"));
			// a is the only task with priority 3, the third of the priority boxes.
			Assert.Equal(new[] { a }, Apply(b, "cbMajor", "on"));
			// The logged-in PM created a and c.
			Assert.Equal(new[] { a, c }, Apply(b, "hselTaskView", "CreatedByMe"));
			Assert.Equal(new[] { b2, a }, Apply(b, "hselTaskView", "Last30Days"));
			Apply(b);
			// Sorting by the Code column orders them N-1, N-2, N-3.
			b.PostBack(Link(b.Html, "", "Code"));
			Assert.Equal(new[] { a, b2, c }, Ids(b.Html));
			// The hidden hselTaskId carries the selected row to the action button.
			b.Post("btnAssignments", "hselTaskId", c.ToString());
			// Url includes the application path, so the expected value has Browser.App in front.
			Assert.Equal(Browser.App + T + "Tasks/Edit.aspx?Assignments=1&TaskId=" + c, b.Url.PathAndQuery);
		}

		[Fact]
		public void CreateTaskStoresTheFormAndQueuesTheAssigneesMail()
		{
			var team = NewTeam("t8_create");
			var b = LogIn("t8_create_pm");
			b.Get(T + "Tasks/Create.aspx");
			// The estimate 1.5 in unit h should be stored as 90 minutes, and the start fields 3,
			// 2, 2027 as 2027-02-03; FinishTo is left unticked.
			var form = new[] { "txbTaskCode", "C-7", "ddlTaskCategory", team.Category.ToString(), "ddlTaskType", "2", "ddlTaskPriority", "2",
				"ddlTaskStatus", "1", "txbEstimationTime", "1.5", "ddlTimeUnit", "h", "StartFrom$ddlDay", "3", "StartFrom$ddlMonth", "2",
				"StartFrom$ddlYear", "2027", "FinishTo$chkEnabled", null, Box(b.Html, "t8_create_dev"), "on", "txbDescription", "What to do" };
			// The same form with markup in the task name must be refused before the valid one is
			// sent.
			b.Post("btnOk", form.Concat(new[] { "txbTaskName", "A <b> task" }).ToArray());
			Assert.Contains("are not alowed in 'Task Name' field.", Err(b.Html));
			b.Post("btnOk", form.Concat(new[] { "txbTaskName", "A new task" }).ToArray());
			Assert.Equal("/Default.aspx", b.Path);
			// NewTeam cleared the category, so the one task found is the one just created.
			int id = Convert.ToInt32(Db.Scalar("select IdTask from tmTask where CategoryId = @p0", team.Category));
			// A FinishTo stored as null comes back as '-' through ifnull; CreatedBy is the
			// logged-in PM.
			Assert.Equal("C-7|A new task|2|2|1|90|2027-02-03|-|What to do|" + team.Pm, Row(@"select concat_ws('|', TaskCode, TaskName, TaskTypeId,
				TaskPriorityId, TaskStatusId, EstimationTime, date(StartFrom), ifnull(FinishTo, '-'), Description, CreatedBy) from tmTask where IdTask = @p0", id));
			Assert.Equal(team.Dev.ToString(), Row("select group_concat(UserId) from tmTaskAssignment where TaskId = @p0", id));
			Assert.Equal("Task C-7 A new task: you are assigned", Mail("t8_create_dev@x.org"));
		}

		[Fact]
		public void TheNextTaskCodeFollowsTheLastOne()
		{
			var team = NewTeam("t8_code");
			var none = NewTeam("t8_code_none");
			// The second project loses its categories and the first team's PM gets role 3 in it,
			// so the PM can switch to a project without categories.
			Db.Scalar("delete from tmCategory where ProjectId = @p0; insert into atUserRole(UserId, ProjectId, RoleId) values(@p1, @p0, 3)", none.Project, team.Pm);
			var b = LogIn("t8_code_pm");
			b.Get(T + "Tasks/Create.aspx");
			// The project has no task yet, so no code is proposed.
			Assert.Equal("", Value(b.Html, "txbTaskCode"));
			Task(team.Category, "REL-0099b", team.Pm);
			b.Get(T + "Tasks/Create.aspx");
			// The proposed code raises the number of the last code and keeps its zero padding and
			// suffix: REL-0099b becomes REL-0100b.
			Assert.Equal("REL-0100b", Value(b.Html, "txbTaskCode"));
			// Switching projects is a postback of ddlProject.
			b.PostBack("ddlProject", "", "ddlProject", none.Project.ToString());
			Assert.Equal("Current Project does not have Categories. Please create project categories or contact your administrator.", Err(b.Html));
			Assert.Matches("name=\"btnOk\"[^>]*disabled", b.Html);
			Assert.Equal("", Value(b.Html, "txbTaskCode"));
			// The assignee list follows the project, so only the chosen project's users get a box.
			Assert.Equal("", Box(b.Html, "t8_code_dev"));
			Assert.NotEqual("", Box(b.Html, "t8_code_none_dev"));
			b.PostBack("ddlProject", "", "ddlProject", team.Project.ToString());
			Assert.DoesNotMatch("name=\"btnOk\"[^>]*disabled", b.Html);
			// Switching back restores the proposed code and the OK button.
			Assert.Equal("REL-0100b", Value(b.Html, "txbTaskCode"));
			Assert.Equal("", Box(b.Html, "t8_code_none_dev"));
			Assert.NotEqual("", Box(b.Html, "t8_code_dev"));
		}

		[Fact]
		public void EditSavesTheDetailsAndTheAssignmentsAndMailsTheAddedUser()
		{
			var team = NewTeam("t8_edit");
			int id = Task(team.Category, "E-1", team.Pm);
			Assign(id, team.Pm);
			// A description with a line break checks that saving the details keeps it unchanged.
			Db.Scalar("update tmTask set Description = 'line one\nline two' where IdTask = @p0", id);
			var b = LogIn("t8_edit_pm");
			b.Get(T + "Tasks/Edit.aspx?Assignments=0&TaskId=" + id);
			Assert.Equal("E-1", Value(b.Html, "txbTaskCode"));
			b.Post("btnOk", "txbTaskName", "<renamed>");
			Assert.Contains("are not alowed", Err(b.Html));
			// The estimate 2 in unit d is stored as 960 minutes, which is 8 hours a day.
			b.Post("btnOk", "txbTaskName", "Renamed", "ddlTaskStatus", "3", "ddlTaskPriority", "4", "txbEstimationTime", "2", "ddlTimeUnit", "d",
				"FinishTo$chkEnabled", "on", "FinishTo$ddlDay", "28", "FinishTo$ddlMonth", "2", "FinishTo$ddlYear", "2027");
			Assert.Equal("Renamed|3|4|960|2027-02-28|line one\nline two", Row(@"select concat_ws('|', TaskName, TaskStatusId, TaskPriorityId, EstimationTime,
				date(FinishTo), Description) from tmTask where IdTask = @p0", id));
			b.Get(T + "Tasks/Edit.aspx?Assignments=1&TaskId=" + id);
			// With Assignments=1 the page shows only the assignment list, not the detail fields.
			Assert.DoesNotContain("txbTaskName", b.Html);
			// Unticking the PM and ticking the developer replaces the assignment and mails the
			// added user.
			b.Post("btnOk", Box(b.Html, "t8_edit_pm"), null, Box(b.Html, "t8_edit_dev"), "on");
			Assert.Equal(team.Dev.ToString(), Row("select group_concat(UserId) from tmTaskAssignment where TaskId = @p0", id));
			Assert.Equal("Task E-1 Renamed: you are assigned", Mail("t8_edit_dev@x.org"));
		}

		[Fact]
		public void RemovingAnAssigneeWithTimeSheetsIsRefused()
		{
			var team = NewTeam("t8_keep");
			int id = Task(team.Category, "K-1", team.Pm);
			Assign(id, team.Dev);
			Sheet(id, team.Dev, 30);
			var b = LogIn("t8_keep_pm");
			b.Get(T + "Tasks/Edit.aspx?Assignments=1&TaskId=" + id);
			// Unticking the developer, who has 30 minutes logged, must leave the assignment as it
			// was.
			b.Post("btnOk", Box(b.Html, "t8_keep_dev"), null);
			Assert.Equal("User 't8_keep_dev' is having timesheets entered and therefore can not be deleted.", Err(b.Html));
			Assert.Equal(team.Dev.ToString(), Row("select group_concat(UserId) from tmTaskAssignment where TaskId = @p0", id));
			// A role 2 user is added and the PM is assigned too, to test a removal by someone
			// without the right.
			int creator = User("t8_keep_creator", team.Project, 2);
			Assign(id, team.Pm);
			var c = LogIn("t8_keep_creator");
			c.Get(T + "Tasks/Edit.aspx?Assignments=1&TaskId=" + id);
			// The creator ticks himself and unticks the developer; the removal fails with the
			// rights error.
			c.Post("btnOk", Box(c.Html, "t8_keep_creator"), "on", Box(c.Html, "t8_keep_dev"), null);
			Assert.Equal("Unexpected Error occurred. Details: You have no right to delete task user assignment.", Err(c.Html));
			// Posting the page again adds the creator and keeps the developer, so all three ids
			// come back sorted, the order group_concat uses.
			c.Post("btnOk");
			Assert.Equal(string.Join(",", new[] { team.Dev, team.Pm, creator }.OrderBy(u => u)),
				Row("select group_concat(UserId order by UserId) from tmTaskAssignment where TaskId = @p0", id));
		}

		[Fact]
		public void ViewShowsTheTaskWithItsTimeSheetsCommentsAttachmentsAndAssignments()
		{
			var team = NewTeam("t8_view");
			int id = Task(team.Category, "V-1", team.Pm);
			Assign(id, team.Dev);
			Sheet(id, team.Dev, 45);
			Db.Scalar("insert into tmTaskComment(TaskId, UserId, Comment, CommentDate) values(@p0, @p1, 'Looks fine', now())", id, team.Dev);
			// FileLength 9 is the length of 'file body'.
			int file = Convert.ToInt32(Db.Scalar(@"insert into tmTaskAttachment(TaskId, UserId, FileContent, FileLength, ContentType, FileName, Description, AttachDate)
				values(@p0, @p1, 'file body', 9, 'text/plain', 'notes.txt', 'Notes', now()); select last_insert_id()", id, team.Dev));
			var b = LogIn("t8_view_pm");
			b.Get(T + "Tasks/View.aspx?TaskId=" + id);
			// The time sheet total of 45 minutes shows as 00:45.
			foreach (var text in new[] { "Task V-1", ">t8_view_dev<", "Total time spent: <span id=\"TimesheetOverview1_lblTotal\">00:45", "Looks fine", ">notes.txt</a>" })
				Assert.Contains(text, b.Html);
			// The download is a postback that carries the attachment id, type and name in hidden
			// fields; the response body is the file content.
			b.PostBack("AttachmentOverview1$btnDownload", "", "AttachmentOverview1$hTaskAttachmentID", file.ToString(),
				"AttachmentOverview1$hContentType", "text/plain", "AttachmentOverview1$hFileName", "notes.txt");
			Assert.Equal("file body", b.Html);
			var other = NewTeam("t8_view_other");
			// An attachment of another project's task, requested through this task's page, must
			// send the user to NotAllowed.
			int hidden = Convert.ToInt32(Db.Scalar(@"insert into tmTaskAttachment(TaskId, UserId, FileContent, FileLength, ContentType, FileName, Description, AttachDate)
				values(@p0, @p1, 'not yours', 9, 'text/plain', 'other.txt', 'Other', now()); select last_insert_id()", Task(other.Category, "V-2", other.Pm), other.Pm));
			b.Get(T + "Tasks/View.aspx?TaskId=" + id);
			b.PostBack("AttachmentOverview1$btnDownload", "", "AttachmentOverview1$hTaskAttachmentID", hidden.ToString(),
				"AttachmentOverview1$hContentType", "text/plain", "AttachmentOverview1$hFileName", "other.txt");
			Assert.Equal("/Authentication/Common/NotAllowed.aspx", b.Path);
			b.Get(T + "Tasks/View.aspx?TaskId=" + id);
			b.PostBack("btnEditComments");
			Assert.Equal(Browser.App + T + "Tasks/TaskComment/Comment.aspx?TaskId=" + id, b.Url.PathAndQuery);
		}

		[Fact]
		public void ObsoleteAsksAndFlagsTheTaskForWhoHoldsTheRight()
		{
			var team = NewTeam("t8_obs");
			int id = Task(team.Category, "O-1", team.Pm);
			var dev = LogIn("t8_obs_dev");
			dev.Get(T + "Tasks/Obsolete.aspx?TaskId=" + id);
			// The developer can open the page, but the Yes button is disabled.
			Assert.Matches("name=\"btnYes\"[^>]*disabled", dev.Html);
			var b = LogIn("t8_obs_pm");
			b.Get(Nav);
			Apply(b, "hselProject", team.Project.ToString());
			// btnDelete on the navigator leads to a confirmation page that names the task.
			b.Post("btnDelete", "hselTaskId", id.ToString());
			Assert.Contains("Task O-1", b.Html);
			b.Post("btnNo");
			Assert.Equal(Nav, b.Path);
			// Obsolete + 0 turns the bit column into a number, so Row reads 0 or 1.
			Assert.Equal("0", Row("select Obsolete + 0 from tmTask where IdTask = @p0", id));
			b.Post("btnDelete", "hselTaskId", id.ToString());
			b.Post("btnYes");
			Assert.Equal(Nav, b.Path);
			Assert.Equal("1", Row("select Obsolete + 0 from tmTask where IdTask = @p0", id));
		}

		[Fact]
		public void AnObsoleteTaskLeavesTheNavigatorsDefaultView()
		{
			var team = NewTeam("t8_gone");
			int kept = Task(team.Category, "G-1", team.Pm), gone = Task(team.Category, "G-2", team.Pm);
			var b = LogIn("t8_gone_pm");
			b.Get(Nav);
			Assert.Equal(new[] { kept, gone }, Apply(b, "hselProject", team.Project.ToString()));
			Db.Scalar("update tmTask set Obsolete = 1 where IdTask = @p0", gone);
			// Apply without fields keeps the project from the page and drops the task flagged
			// obsolete.
			Assert.Equal(new[] { kept }, Apply(b));
		}

		[Fact]
		public void AttachDownloadsAndDeletesAFile()
		{
			var team = NewTeam("t8_att");
			int id = Task(team.Category, "A-1", team.Pm);
			var b = LogIn("t8_att_pm");
			// Counts the server's open connections before and after ten loads of the page,
			// allowing at most two more afterwards.
			const string Connected = "select variable_value from information_schema.global_status where variable_name = 'THREADS_CONNECTED'";
			int connected = Convert.ToInt32(Db.Scalar(Connected));
			for (int i = 0; i < 10; i++)
				b.Get(T + "Tasks/TaskAttachment/Attach.aspx?TaskId=" + id);
			Assert.InRange(Convert.ToInt32(Db.Scalar(Connected)), 0, connected + 2);
			// Posting without a file stores nothing.
			b.Post("AttachSaver");
			Assert.Equal("0", Row("select count(*) from tmTaskAttachment where TaskId = @p0", id));
			// 8 is the length of 'the plan', and the uploader is the PM.
			b.PostFile("AttachSaver", "FileAttachment", "plan.txt", Encoding.ASCII.GetBytes("the plan"), "text/plain", "AttachDescription", "Plan");
			Assert.Equal("plan.txt|text/plain|8|Plan|" + team.Pm, Row(@"select concat_ws('|', FileName, ContentType, FileLength, Description, UserId)
				from tmTaskAttachment where TaskId = @p0", id));
			string page = b.Html;
			b.PostBack(Link(page, "plan.txt", "Download"));
			Assert.Equal("the plan", b.Html);
			// The download replaced Html with the file body, so the listing is put back to take
			// the Delete link from it.
			b.Html = page;
			b.PostBack(Link(page, "plan.txt", "Delete"));
			Assert.DoesNotContain("plan.txt", b.Html);
			Assert.Equal("0", Row("select count(*) from tmTaskAttachment where TaskId = @p0", id));
			// Eleven attachments whose descriptions run backwards: f01 gets d11 and f11 gets d01.
			for (int i = 1; i <= 11; i++)
				Db.Scalar(@"insert into tmTaskAttachment(TaskId, UserId, FileContent, FileLength, ContentType, FileName, Description, AttachDate)
					values(@p0, @p1, 'x', 1, 'text/plain', @p2, @p3, now())", id, team.Pm, "f" + i.ToString("00") + ".txt", "d" + (12 - i).ToString("00"));
			b.Get(T + "Tasks/TaskAttachment/Attach.aspx?TaskId=" + id);
			// Sorted by description, f11 (d01) comes first and f01 (d11) last; the next-page link,
			// written as &gt;, then shows f01 but not f11.
			b.PostBack(Link(b.Html, "", "Description"));
			Assert.Contains(">f11.txt<", b.Html);
			b.PostBack(Link(b.Html, "", "&gt;"));
			Assert.Contains(">f01.txt<", b.Html);
			Assert.DoesNotContain(">f11.txt<", b.Html);
		}

		[Fact]
		public void CommentNotifiesKeepsTheChoiceAndDeletes()
		{
			var team = NewTeam("t8_com");
			int id = Task(team.Category, "M-1", team.Pm);
			var b = LogIn("t8_com_pm");
			b.Get(T + "Tasks/TaskComment/Comment.aspx?TaskId=" + id);
			// Ticking the developer sends a notice, and chkSavePreferences keeps that choice for
			// the next visit.
			b.Post("CommentSaver", "CommentText", "Please review", Box(b.Html, "t8_com_dev"), "on", "chkSavePreferences", "on");
			Assert.Contains("Please review", b.Html);
			Assert.Equal("Task M-1 Task M-1: new comment by t8_com_pm", Mail("t8_com_dev@x.org"));
			int comment = Convert.ToInt32(Db.Scalar("select IdTaskComment from tmTaskComment where TaskId = @p0", id));
			// The notify row is written along with the mail, so it is polled too; 1 in Succeeded
			// is the expected outcome.
			Assert.Equal(team.Dev + "|1", Poll("select concat_ws('|', UserId, Succeeded) from tmNotifyUsers where TaskCommentId = @p0", comment));
			b.Get(T + "Tasks/TaskComment/Comment.aspx?TaskId=" + id);
			// On reload the developer's box is checked, which is the saved preference.
			Assert.Matches("name=\"" + Regex.Escape(Box(b.Html, "t8_com_dev")) + "\" checked", b.Html);
			b.PostBack(Link(b.Html, "Please review", "Delete"));
			Assert.DoesNotContain("Please review", b.Html);
			Assert.Equal("0", Row("select count(*) from tmTaskComment where TaskId = @p0", id));
		}

		/// <summary>
		/// One line per entry: minutes, the stored comment and the task's current status, because
		/// adding an entry also sets the task status.
		/// </summary>
		const string Sheets = "select concat_ws('|', s.TimeSpent, s.Comment, t.TaskStatusId) from tmTaskSheets s join tmTask t on t.IdTask = s.TaskId where s.TaskId = @p0";

		[Fact]
		public void TheTimeSheetAddsEditsAndDeletesEntriesAndSetsTheStatus()
		{
			var team = NewTeam("t8_sheet");
			int id = Task(team.Category, "S-1", team.Pm);
			Assign(id, team.Dev);
			var b = LogIn("t8_sheet_dev");
			b.Get(T + "Tasks/TaskProgress/TimeSheet.aspx");
			Assert.Contains("No time sheet entries for this day.", b.Html);
			// An entry without hours and minutes is refused.
			b.Post("btnAdd", "ddlTask", id.ToString(), "Status", "rbInProgress");
			Assert.Equal("Enter spent time on selected task.", Err(b.Html));
			// 1 h 30 is stored as 90 minutes, the comment HTML-encoded, and rbInProgress sets the
			// task to status 3.
			b.Post("btnAdd", "ddlTask", id.ToString(), "ddlHour", "1", "ddlMinute", "30", "Status", "rbInProgress", "CommentText", "a < b");
			Assert.Equal("90|a &lt; b|3", Row(Sheets, id));
			b.PostBack(Link(b.Html, "1:30", "Edit"));
			// The edit box shows the stored encoded text; line breaks are removed before matching.
			Assert.Contains(">a &lt; b</textarea>", b.Html.Replace("\r\n", ""));
			// 2 h 5 is 125 minutes, and rbFinish sets status 4.
			b.Post("btnUpdate", "ddlHour", "2", "ddlMinute", "5", "Status", "rbFinish", "CommentText", "a < b");
			Assert.Equal("125|a &lt; b|4", Row(Sheets, id));
			Assert.Contains("02:05", b.Html);
			b.PostBack(Link(b.Html, "2:05", "Delete"));
			Assert.Equal("0", Row("select count(*) from tmTaskSheets where TaskId = @p0", id));
		}

		[Fact]
		public void AUserWithoutATaskRightIsRefusedThePage()
		{
			var team = NewTeam("t8_deny");
			int id = Task(team.Category, "D-1", team.Pm);
			// A user with role 7, who is refused attaching and commenting below.
			User("t8_deny_rep", team.Project, 7);
			var dev = LogIn("t8_deny_dev");
			// Role 1 in the project is not enough to create tasks or to edit a task or its
			// assignments.
			foreach (var page in new[] { "Tasks/Create.aspx", "Tasks/Edit.aspx?Assignments=0&TaskId=" + id, "Tasks/Edit.aspx?Assignments=1&TaskId=" + id })
			{
				dev.Get(T + page);
				Assert.Equal("/Authentication/Common/NotAllowed.aspx", dev.Path);
			}
			var reporter = LogIn("t8_deny_rep");
			foreach (var page in new[] { "Tasks/TaskAttachment/Attach.aspx", "Tasks/TaskComment/Comment.aspx" })
			{
				reporter.Get(T + page + "?TaskId=" + id);
				Assert.Equal("/Authentication/Common/NotAllowed.aspx", reporter.Path);
			}
			// A user with no role in the project is refused even the view page.
			Db.AddUser("t8_deny_out");
			var outsider = LogIn("t8_deny_out");
			outsider.Get(T + "Tasks/View.aspx?TaskId=" + id);
			Assert.Equal("/Authentication/Common/NotAllowed.aspx", outsider.Path);
		}
	}
}
