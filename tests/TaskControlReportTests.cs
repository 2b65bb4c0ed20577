/*
 * Checks the TaskControl report pages against rows the tests insert straight into the database,
 * all named with a t9 prefix under project t9_proj. xUnit builds a new instance for each test, so
 * the constructor runs before every test: it deletes what an earlier run left, then makes the
 * project, two users and an admin session. The Task and Sheet helpers add rows, Generate or a
 * direct post runs a report, and Row reads back the cells of one grid row found by its text. Times
 * go in as minutes and come back as hh:mm, so 90 reads as 01:30.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static ProjectTracking.Tests.Site;

namespace ProjectTracking.Tests
{
	/// <summary>The nine TaskControl reports, each on tasks, time sheets and check-ins of its own project.</summary>
	public class TaskControlReportTests
	{
		/// <summary>
		/// Ids of the project, its category and the two users, set once by the constructor for the
		/// test that follows.
		/// </summary>
		readonly int project, category, dev, qa;
		readonly DateTime today = DateTime.Today;
		/// <summary>
		/// One browser session per test, logged in as admin by the constructor.
		/// </summary>
		readonly Browser b = new Browser();

		public TaskControlReportTests()
		{
			// Rows are matched by the t9 prefix and by name rather than by id, because the ids of
			// an earlier run are unknown here. Sheets and assignments go with their tasks, files
			// go with folder t9src, and categories and roles go with t9_proj, so each test sees
			// only its own rows.
			Db.Scalar(@"delete s, a from tmTask t left join tmTaskSheets s on s.TaskId = t.IdTask
				left join tmTaskAssignment a on a.TaskId = t.IdTask where t.TaskName like 't9%';
				delete from scRevision where Comment like 't9%'; delete f, d from scFolder d left join scFile f on f.FolderId = d.IdFolder where d.Name = 't9src';
				delete from tmTask where TaskName like 't9%'; delete c, r from ctProject p left join tmCategory c on c.ProjectId = p.IdProject
				left join atUserRole r on r.ProjectId = p.IdProject where p.Name = 't9_proj'");
			project = Db.AddProject("t9_proj");
			// The select expects the new project to come with a category already; every task below
			// is filed under it.
			category = Convert.ToInt32(Db.Scalar("select IdCategory from tmCategory where ProjectId = @p0", project));
			dev = Db.AddUser("t9_dev");
			qa = Db.AddUser("t9_qa");
			// Both users get role 1 in the project in one insert of two rows, with @p1 shared by
			// both.
			Db.Scalar("insert into atUserRole(UserId, ProjectId, RoleId) values(@p0, @p1, 1), (@p2, @p1, 1)", dev, project, qa);
			b.LogIn("admin", "admin");
			// Landing on Default.aspx shows the login worked before any report is opened.
			Assert.EndsWith("/Default.aspx", b.Path);
		}

		/// <summary>A task of the test project: estimate in minutes, status 1-5, finish date, last change.</summary>
		int Task(string name, int? estimate = null, int status = 3, DateTime? finish = null, DateTime? changed = null, int? assignee = null)
		{
			// Type 1, priority 3, an empty code and creator 1 are fixed. CreatedOn and LastUpdate
			// both take changed, which defaults to 30 days back, so a task does not count as
			// recently changed unless a test says so.
			int id = Convert.ToInt32(Db.Scalar(@"insert into tmTask(CategoryId, TaskTypeId, TaskStatusId, TaskPriorityId, TaskCode, TaskName,
				EstimationTime, FinishTo, CreatedBy, CreatedOn, LastUpdate) values(@p0, 1, @p1, 3, '', @p2, @p3, @p4, 1, @p5, @p5); select last_insert_id()",
				category, status, name, estimate, finish, changed ?? DateTime.Now.AddDays(-30)));
			if (assignee != null) Db.Scalar("insert into tmTaskAssignment values(@p0, @p1, now())", id, assignee);
			return id;
		}

		void Sheet(int task, int user, int minutes, DateTime date, string comment = "")
		{
			// Each entry gets status 3 and the given ProgressDate, which decides whether it falls
			// in a report's range.
			Db.Scalar("insert into tmTaskSheets(TaskId, UserId, TimeSpent, Comment, TaskStatusId, ProgressDate) values(@p0, @p1, @p2, @p3, 3, @p4)",
				task, user, minutes, comment, date);
		}

		/// <summary>Opens a report built on ReportTasks and generates it for the test project (or for none).</summary>
		void Generate(string page, bool tick = true)
		{
			b.Get("/TaskControl/Reports/" + page);
			Assert.EndsWith(page, b.Path);
			// The checkbox list renders each project as an input followed by its label, so the
			// input just before the label t9_proj is the box to tick.
			string box = Regex.Match(b.Html, "name=\"([^\"]*cblProjects[^\"]*)\"[^>]*>\\s*<label[^>]*>t9_proj<").Groups[1].Value;
			Assert.NotEqual("", box);
			// With tick false, every project box is posted with null and none is ticked, which
			// reaches the page's validation.
			if (tick) b.Post("btnGenerate", box, "on");
			else b.Post("btnGenerate", Regex.Matches(b.Html, "name=\"([^\"]*cblProjects[^\"]*)\"").Cast<Match>().SelectMany(m => new[] { m.Groups[1].Value, null }).ToArray());
		}

		/// <summary>The cells of the grid row holding the text, or null.</summary>
		string[] Row(string text)
		{
			// The negative lookahead stops a match from running into another <tr>, so a row that
			// encloses a nested table is not taken in place of the inner row.
			var row = Regex.Matches(b.Html, "<tr[^>]*>((?:(?!<tr).)*?)</tr>", RegexOptions.Singleline).Cast<Match>()
				.FirstOrDefault(m => m.Groups[1].Value.Contains(text));
			// Tags inside each cell are stripped and the text trimmed, so a linked cell reads as
			// its plain text.
			return row == null ? null : Regex.Matches(row.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
				.Select(c => Regex.Replace(c.Groups[1].Value, "<[^>]*>", "").Trim()).ToArray();
		}

		[Fact]
		public void TimeSheetsListEachEntryOfTheRangeWithItsMinutes()
		{
			int t = Task("t9 sheets");
			// Three entries: now, yesterday at 9:00 and five days back; the report's default range
			// takes the first two but not the last.
			Sheet(t, dev, 90, DateTime.Now, "t9 today");
			Sheet(t, qa, 20, today.AddDays(-1).AddHours(9), "t9 yesterday");
			Sheet(t, dev, 45, today.AddDays(-5), "t9 last week");
			Generate("TimeSheets.aspx");
			// Columns: date, project, code, task, priority, status, user, finish, estimated, spent, details.
			string[] row = Row("t9 today");
			// Cells 1, 6 and 9 are project, user and spent time; 90 minutes shows as 01:30.
			Assert.Equal(new[] { "t9_proj", "t9_dev", "01:30" }, new[] { row[1], row[6], row[9] });
			Assert.Equal(new[] { "t9_qa", "00:20" }, new[] { Row("t9 yesterday")[6], Row("t9 yesterday")[9] });
			Assert.Null(Row("t9 last week"));
		}

		[Fact]
		public void TimeSheetsSummarySubtotalsAddUpToTheTotal()
		{
			// The first of the month at 10:00, so the entry 14 days later still falls on the 15th
			// of the same month.
			DateTime first = new DateTime(today.Year, today.Month, 1, 10, 0, 0);
			int t = Task("t9 summary");
			Sheet(t, dev, 60, first);
			Sheet(t, dev, 30, first.AddHours(1));
			Sheet(t, qa, 45, first);
			Sheet(t, dev, 120, first.AddDays(14));
			b.Get("/TaskControl/Reports/TimeSheetsSummary.aspx");
			// This report takes its project from the ddlProject list, not from the checkbox list
			// that Generate uses.
			b.Post("btnGenerate", "ddlProject", project.ToString());
			// Reads the last hh:mm cell of each row with the given class, which is the spent time.
			string[] Spent(string css) => Regex.Matches(b.Html, "<tr class=\"" + css + "\">(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
				.Select(m => Regex.Match(m.Groups[1].Value, "([0-9:]+)</td>\\s*$").Groups[1].Value).ToArray();
			// The figures match one subtotal per user and day: the developer's 60 + 30 = 90 on the
			// 1st, the QA user's 45, then 120 on the 15th.
			Assert.Equal(new[] { "01:30", "00:45", "02:00" }, Spent("DataTableSubtotal1"));
			// Per day, 90 + 45 = 135 minutes is 02:15 and 120 is 02:00; the total is 255 minutes,
			// which is 04:15.
			Assert.Equal(new[] { "02:15", "02:00" }, Spent("DataTableSubtotal2"));
			Assert.Equal(new[] { "04:15" }, Spent("DataTableTotal"));
			// A start year after this one leaves no entry in the range.
			b.Post("btnGenerate", "ddlProject", project.ToString(), "ddlYearFrom", (today.Year + 1).ToString());
			Assert.Contains("Following request has produced no data.", b.Html);
		}

		[Fact]
		public void CurrentAssignmentsShowTheUsersOpenTasksWithHisTime()
		{
			int open = Task("t9 open", estimate: 240, assignee: dev);
			Task("t9 done", status: 4, assignee: dev);
			Task("t9 other", assignee: qa);
			Sheet(open, dev, 50, DateTime.Now);
			Sheet(open, qa, 10, DateTime.Now);
			// This page takes the user from the query string and has no generate step.
			b.Get("/TaskControl/Reports/CurrentAssignments.aspx?UserId=" + dev);
			Assert.Equal(new[] { "t9_dev", "t9_proj" }, Row("t9 open").Take(2).ToArray());
			// The estimate of 240 minutes is 04:00 and the developer's own 50 is 00:50; 01:00 adds
			// the QA user's 10 to that.
			Assert.Equal(new[] { "04:00", "00:50", "01:00" }, Row("t9 open").Skip(7).ToArray());
			// Status 4 counts as finished, and the third task belongs to the other user.
			Assert.Null(Row("t9 done"));
			Assert.Null(Row("t9 other"));
		}

		[Fact]
		public void UnassignedTasksLeaveOutAssignedAndFinishedOnes()
		{
			Task("t9 nobody");
			Task("t9 assigned", assignee: dev);
			Task("t9 finished", status: 4);
			b.Get("/TaskControl/Reports/UnassignedTasks.aspx");
			b.Post("btnGenerate", "ddlProject", project.ToString());
			// Column 0 is the project.
			Assert.Equal("t9_proj", Row("t9 nobody")[0]);
			Assert.Null(Row("t9 assigned"));
			Assert.Null(Row("t9 finished"));
		}

		[Fact]
		public void BehindEstimationShowsOnlyTasksOverTheirEstimate()
		{
			// Posting with no project ticked must be refused before any task exists.
			Generate("BehindEstimation.aspx", tick: false);
			Assert.Contains("At least one project must be selected.", b.Html);
			int over = Task("t9 over", estimate: 60), under = Task("t9 under", estimate: 120);
			Sheet(over, dev, 90, DateTime.Now);
			Sheet(under, dev, 90, DateTime.Now);
			Generate("BehindEstimation.aspx");
			// Estimate 60 against 90 spent gives 01:00, 01:30 and 30 minutes over; the other task
			// spent 90 of 120 and is not listed.
			Assert.Equal(new[] { "01:00", "01:30", "Over the estimate by 00:30" }, Row("t9 over").Skip(8).ToArray());
			Assert.Null(Row("t9 under"));
		}

		[Fact]
		public void BehindScheduleShowsUnfinishedTasksPastTheirFinishDate()
		{
			Task("t9 late", finish: today.AddDays(-3));
			Task("t9 finished late", status: 4, finish: today.AddDays(-3));
			Task("t9 not yet", finish: today.AddDays(3));
			Generate("BehindSchedule.aspx");
			// An open task (status 3) due three days ago reads as 3 day(s) late; status 4 and a
			// future date are both left out.
			Assert.Equal("3 day(s) late", Row("t9 late").Last());
			Assert.Null(Row("t9 finished late"));
			Assert.Null(Row("t9 not yet"));
			// After sorting by the Task column, a bare btnGenerate post reruns the report without
			// ticking again and picks up a task inserted since.
			b.PostBack(Link(b.Html, "", "Task"));
			Task("t9 later late", finish: today.AddDays(-2));
			b.Post("btnGenerate");
			Assert.Equal("2 day(s) late", Row("t9 later late").Last());
		}

		[Fact]
		public void ChangesShowTasksChangedInTheRange()
		{
			Task("t9 changed", changed: DateTime.Now);
			Task("t9 untouched", changed: today.AddDays(-10));
			Generate("Changes.aspx");
			// The helper sets CreatedOn equal to LastUpdate, which the report shows as Created;
			// the task changed ten days back is out of range.
			Assert.Equal("Created", Row("t9 changed").Last());
			Assert.Null(Row("t9 untouched"));
		}

		[Fact]
		public void CodeChangesShowTheCheckInsLinkedToTasks()
		{
			int t = Task("t9 coded");
			// The C# literal becomes '\\t9src\\' in the SQL, which MySQL reads as \t9src\, the
			// prefix of the expected path.
			int folder = Convert.ToInt32(Db.Scalar("insert into scFolder(ProjectId, ParentId, Name, RelativePath) values(@p0, null, 't9src', '\\\\t9src\\\\'); select last_insert_id()", project));
			int file = Convert.ToInt32(Db.Scalar("insert into scFile(FolderId, Name) values(@p0, 'a.cs'); select last_insert_id()", folder));
			// Version 2 is stamped now and version 1 ten days back, so only version 2 falls in the
			// range.
			Db.Scalar(@"insert into scRevision(FileId, Version, Comment, TaskId, UserId, TimeStamp) values(@p0, 2, 't9 fix', @p1, @p2, now()),
				(@p0, 1, 't9 old', @p1, @p2, @p3)", file, t, dev, today.AddDays(-10));
			Generate("CodeChanges.aspx");
			// Column 6 holds the user who checked in.
			Assert.Equal("t9_dev", Row("t9 coded")[6]);
			Assert.Equal("\\t9src\\a.cs version 2: t9 fix", Row("t9 coded").Last());
			Assert.DoesNotContain("t9 old", b.Html);
		}

		[Fact]
		public void UserEfficiencyComparesEstimatedAndSpentTime()
		{
			int a = Task("t9 fast", estimate: 120), c = Task("t9 slow", estimate: 60);
			Sheet(a, dev, 60, DateTime.Now);
			Sheet(c, dev, 90, DateTime.Now);
			Sheet(c, dev, 30, today.AddDays(-10));
			b.Get("/TaskControl/Reports/UserEfficiency.aspx");
			b.Post("btnGenerate", "ddlUsers", dev.ToString());
			// Estimates 120 + 60 = 180 minutes (03:00) against 60 + 90 = 150 spent in range
			// (02:30; the 30 minutes from ten days back do not count) give 180 / 150 = 120.00%.
			// Matching the raw cell markup finds the row whose cell is exactly t9_dev.
			Assert.Equal(new[] { "t9_dev", "2", "03:00", "02:30", "120.00%" }, Row("<td>t9_dev</td>"));
		}
	}
}
