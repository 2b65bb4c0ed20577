/*
 * Exercises the build and deploy pages: creating, editing, listing and clearing builds, running a
 * build, and deploying builds or chosen files into a folder. Setup creates a project with a
 * developer, logs in and uploads two files through the client Upload endpoint, so a build defined
 * afterwards holds two revisions. Server deploys run in the background, and Progress polls the
 * progress page keyed by the Tag until a condition holds. Where a page leaves work to the browser,
 * the tests make those requests themselves with Upload and Download and then post the page's
 * server-side button.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static ProjectTracking.Tests.Site;

namespace ProjectTracking.Tests
{
	/// <summary>
	/// Builds and deploy. Server deploys run the stand-in component inside the site; where a
	/// page hands work to the browser's component, the test plays it over HTTP against Client/*.aspx.
	/// </summary>
	public class SourceControlBuildTests
	{
		/// <summary>
		/// C is the client endpoint folder; B is the folder of the build pages.
		/// </summary>
		const string C = "/SourceControl/Client/", B = "/SourceControl/UI/Build/";

		/// <summary>A project whose developer (user Tag) added \src\y.txt and \x.txt; a deploy folder under the temp folder.</summary>
		class Setup
		{
			/// <summary>
			/// X and Y are the file ids of \x.txt and \src\y.txt.
			/// </summary>
			public int P, U, X, Y;
			public string Tag, Folder;
			public Browser b;
			public Setup(string tag)
			{
				Tag = tag;
				P = Db.AddScProject(tag);
				U = Db.AddDeveloper(tag, P, @"C:\w\" + tag);
				// The deploy target under the temp folder is named by the tag and removed first,
				// so leftover files cannot satisfy Deployed.
				Folder = Path.Combine(Path.GetTempPath(), tag);
				if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
				b = LogIn(tag);
				Y = Add(@"\src\y.txt", "y of " + tag);
				X = Add(@"\x.txt", "x of " + tag);
			}
			int Add(string rel, string text)
			{
				// FullPath places the file under the developer's working folder C:\w\<tag>; the
				// server takes the relative path from that.
				Upload(b, "UserId=" + U + "&FullPath=" + Uri.EscapeDataString(@"C:\w\" + Tag + rel), text);
				object id = Db.Scalar("select IdFile from scFile f join scFolder fo on fo.IdFolder = f.FolderId where fo.ProjectId = @p0 and concat(fo.RelativePath, f.Name) = @p1", P, rel);
				return id == null ? throw new Exception("the upload of " + rel + " was not stored") : Convert.ToInt32(id);
			}
			public int Build(string name) => Convert.ToInt32(Db.Scalar(@"call sp_scBuildInsert(@p0, @p1, '', 'make', 'C:\\out', 0, @r); select @r", P, name));
			/// <summary>
			/// Sets the developer's deploy folder to Folder directly in the database, bypassing the
			/// DeploySetup page.
			/// </summary>
			public void SetFolder() => Db.Scalar("call sp_scDeployUpdate(@p0, @p1, @p2, 0, @r)", P, U, Folder);
			/// <summary>
			/// Returns null when the file is absent, so results can tell a missing file from an
			/// empty one, for example "x of t7_file|" when y was not deployed.
			/// </summary>
			public string Deployed(string rel) { string f = Path.Combine(Folder, rel); return File.Exists(f) ? File.ReadAllText(f) : null; }
			public string Status(int build) => Convert.ToString(Db.Scalar("select DeployStatus from scBuildDeploy where BuildId = @p0 and UserId = @p1", build, U));
			/// <summary>Posts the main screen's menu command with the given files selected.</summary>
			public void Menu(string command, string files = "")
			{
				// The main screen is loaded first so the menu postback is posted from that page.
				b.Get("/SourceControl/UI/scMainFull.aspx");
				b.Post("ucMain$btnMenu", "ucMain$hFileSel", files, "ucMain$Menu$hMenuCommand", command);
			}
			/// <summary>Polls the deploy's progress page until the condition holds; returns the page.</summary>
			public string Progress(Func<string, bool> until)
			{
				// Makes up to 150 polls 200 ms apart, about 30 seconds. The condition is tested
				// after each fetch, and polling stops early once the page says the deploy was not
				// started; the exception carries the page text stripped of tags.
				string t = "";
				for (int i = 0; i < 150 && !t.Contains("not started."); i++, Thread.Sleep(200))
				{
					t = Encoding.UTF8.GetString(b.Raw(B + "ServerDeployProgress.aspx?DeployKey=Deploy_" + Tag));
					if (until(t)) return t;
				}
				throw new TimeoutException("the deploy did not get there: " + Regex.Replace(t, "<[^>]*>|\\s+", " "));
			}
		}

		/// <summary>
		/// Decoded values of the inputs with the given class (f by default), which hold ?-separated
		/// records such as id?relative path?local path.
		/// </summary>
		static string[] Rows(string html, string cls = "f") => Regex.Matches(html, "class=\"" + cls + "\"(?: checked)? value=\"([^\"]*)\"").Cast<Match>().Select(m => System.Net.WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
		/// <summary>
		/// Finds the input with exactly that id and then its value attribute; returns "" if either
		/// is missing.
		/// </summary>
		static string Value(string html, string id) => System.Net.WebUtility.HtmlDecode(Regex.Match(Regex.Match(html, "<input[^>]*\\sid=\"" + id + "\"[^>]*>").Value, "\\svalue=\"([^\"]*)\"").Groups[1].Value);
		/// <summary>The cells of the build grid's rows (Manage).</summary>
		static string[] Builds(string html) => Regex.Matches(html, "<tr[^>]*onclick[^>]*>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
			.Select(r => string.Join(";", Regex.Matches(r.Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>().Select(c => Regex.Replace(c.Groups[1].Value, "<[^>]*>", "").Trim()))).ToArray();

		[Fact]
		public void EditCreatesABuildOfTheCurrentRevisionsAndChangesIt()
		{
			var s = new Setup("t7_edit");
			s.b.Get(B + "Manage.aspx?ProjectId=" + s.P);
			s.b.Post("btnNew");
			// A new build is proposed under the name Build 1.
			Assert.Equal("Build 1", Value(s.b.Html, "tbName"));
			// An empty name fails in the database, and the page reports the error.
			s.b.Post("btnOk", "tbName", "", "tbBuildFolder", @"C:\out");
			Assert.Contains("Couldn't create build, because of an internal database error.", Err(s.b.Html));
			s.b.Post("btnOk", "tbName", "nightly", "tbBuildCommand", "make all", "tbBuildFolder", @"C:\out", "chkClearFolder", "on");
			Assert.Equal(B + "Manage.aspx?ProjectId=" + s.P, s.b.Path + s.b.Url.Query);
			int build = Convert.ToInt32(Db.Scalar("select IdBuild from scBuild where ProjectId = @p0 and Name = 'nightly' and BuildCommand = 'make all' and ClearBuildFolder = 1", s.P));
			s.b.Get(B + "Edit.aspx?ProjectId=" + s.P + "&BuildId=" + build);
			Assert.Equal(@"C:\out", Value(s.b.Html, "tbBuildFolder"));
			// Show Files lists the current revisions with their MD5 sums, y before x.
			s.b.Post("btnShowFiles");
			Assert.Matches(new Regex(@"<td>\\src\\y.txt</td>.*<td>" + Db.Md5("y of t7_edit") + @"</td>.*<td>\\x.txt</td>", RegexOptions.Singleline), s.b.Html);
			// Posting null for chkClearFolder leaves the box unticked, which sets ClearBuildFolder
			// to 0.
			s.b.Post("btnOk", "tbName", "nightly 2", "chkClearFolder", null);
			Assert.Equal("nightly 2:0", Db.Scalar("select concat(Name, ':', ClearBuildFolder) from scBuild where IdBuild = @p0", build));
			// An unknown build id surfaces as an error on the Edit page.
			s.b.Get(B + "Edit.aspx?ProjectId=" + s.P + "&BuildId=999999");
			Assert.Equal("There is no row at position 0.", Err(s.b.Html));
		}

		[Fact]
		public void ManageListsTheBuildsAndClearingTheOutputKeepsTheDefinition()
		{
			var s = new Setup("t7_manage");
			int old = s.Build("old"), build = s.Build("new");
			// Uploading with BuildId and BuildFolder stores an output file of the build, which
			// Manage then lists as Built.
			Upload(s.b, "UserId=" + s.U + "&BuildId=" + build + "&BuildFolder=C%3A%5Cout&FullPath=" + Uri.EscapeDataString(@"C:\out\bin\app.dll"), "dll!");
			s.b.Get(B + "Manage.aspx?ProjectId=" + s.P);
			// The size column is the sum of the original sizes of the build's revisions.
			string size = Db.Scalar("select sum(OriginalSize) from scRevision r join scBuildRevision br on br.RevisionId = r.IdRevision where br.BuildId = @p0", build).ToString();
			// The newest build comes first; each row reads id, name, then status, deploy status,
			// revision count and size.
			Assert.Matches("^" + build + ";new;.*;Built;Not deployed;2;" + size + ";1;4$", Builds(s.b.Html)[0]);
			Assert.Matches("^" + old + ";old;.*;Not built;Not deployed;2;" + size + ";0;0$", Builds(s.b.Html)[1]);
			// Edit with no build selected is refused.
			s.b.Post("btnEdit");
			Assert.Equal("Plase select a build first.", Err(s.b.Html));
			// Selects the first grid row by replaying its __doPostBack target, read from the
			// HTML-encoded link.
			s.b.PostBack(Regex.Match(s.b.Html, @"__doPostBack\(&#39;(dgBuilds\$\w+\$\w+)&#39;").Groups[1].Value);
			// Clearing drops the output files but keeps the name, command and revisions.
			s.b.Post("btnClearBuild");
			Assert.Matches("^" + build + ";new;.*;Not built;Not deployed;2;" + size + ";0;0$", Builds(s.b.Html)[0]);
			Assert.Equal("new:make:2:0", Db.Scalar("select concat(Name, ':', BuildCommand, ':', (select count(*) from scBuildRevision where BuildId = @p0), ':', (select count(*) from scBuildFile where BuildId = @p0)) from scBuild where IdBuild = @p0", build));
			// Delete removes the still selected build, leaving one.
			s.b.Post("btnDelete");
			Assert.Single(Builds(s.b.Html));
			Assert.Null(Db.Scalar("select IdBuild from scBuild where IdBuild = @p0", build));
		}

		[Fact]
		public void ServerDeployWritesEveryFileOfTheBuildAndStoresSucc()
		{
			var s = new Setup("t7_deploy");
			int build = s.Build("b");
			// Selects the build on Manage and opens its Deploy page.
			void Deploy()
			{
				s.b.Get(B + "Manage.aspx?ProjectId=" + s.P);
				s.b.PostBack(Regex.Match(s.b.Html, @"__doPostBack\(&#39;(dgBuilds\$\w+\$\w+)&#39;").Groups[1].Value);
				s.b.Post("btnDeploy");
				Assert.Equal(B + "Deploy.aspx?ProjectId=" + s.P + "&BuildId=" + build, s.b.Path + s.b.Url.Query);
			}
			// The first attempt fails because no deploy folder is set yet.
			Deploy();
			s.b.Post("btnDeploy");
			Assert.Equal("Please set your deploy folder first.", Err(s.b.Html));
			s.b.Get(B + "Manage.aspx?ProjectId=" + s.P);
			s.b.Post("btnDeploySetup");
			// A blank deploy folder trips the required-field validator.
			s.b.Post("btnOk", "tbDeployURL", "");
			Assert.Matches("id=\"RequiredFieldValidator1\"[^>]*>Enter the deploy folder.<", s.b.Html);
			s.b.Post("btnOk", "tbDeployURL", s.Folder);
			Assert.Equal(B + "Manage.aspx?ProjectId=" + s.P, s.b.Path + s.b.Url.Query);
			Deploy();
			Assert.Contains("class=\"folder\">" + s.Folder + "<", s.b.Html);
			s.b.Post("btnDeploy");
			// Starting the deploy embeds the progress page keyed by the tag.
			Assert.Contains("ServerDeployProgress.aspx?DeployKey=Deploy_t7_deploy", s.b.Html);
			// The progress page ends with a window.open back to Manage once the deploy is over.
			Assert.Contains("window.open('/ProjectTracking" + B + "Manage.aspx?ProjectId=" + s.P + "','_parent')", s.Progress(p => p.Contains("window.open")));
			// Both files are written, with \src\ recreated as a subfolder.
			Assert.Equal("x of t7_deploy|y of t7_deploy", s.Deployed("x.txt") + "|" + s.Deployed("src/y.txt"));
			Assert.Equal("SUCC", s.Status(build));
			s.b.Get(B + "Manage.aspx?ProjectId=" + s.P);
			Assert.Contains(";Succeeded;", Builds(s.b.Html)[0]);
		}

		[Fact]
		public void BuildHandsTheBuildsRevisionsToTheControlAndGetItsOutput()
		{
			var s = new Setup("t7_build");
			int build = s.Build("b");
			// Checking x out and uploading new content checks in a new revision after the build
			// was defined.
			Db.Scalar("call sp_scFileCheckOut(@p0, @p1, '', @r)", s.X, s.U);
			Upload(s.b, "FileId=" + s.X + "&Comment=&TaskId=-1", "x changed");
			s.b.Get(B + "Build.aspx?ProjectId=" + s.P + "&BuildId=" + build);
			Assert.Equal("make|C:\\out|0", Value(s.b.Html, "cmd") + "|" + Value(s.b.Html, "folder") + "|" + Value(s.b.Html, "clear"));
			// The build still lists the revisions it was made with, so x downloads as its original
			// text, not "x changed".
			Assert.Equal(new[] { @"\src\y.txt?C:\out\src\y.txt", @"\x.txt?C:\out\x.txt" }, Rows(s.b.Html).Select(r => string.Join("?", r.Split('?').Skip(1).Take(2))));
			Assert.Equal("y of t7_build|x of t7_build", string.Join("|", Rows(s.b.Html).Select(r => Download(s.b, "FileId=" + r.Split('?')[0]))));
			// ul is the query string the page gives for uploading build output; the test posts
			// Init=1 with an empty body before sending the file.
			string ul = C + "Upload.aspx" + Value(s.b.Html, "ul");
			s.b.Raw(ul + "&Init=1", new byte[0]);
			Upload(s.b, ul.Substring(ul.IndexOf('?') + 1) + "&FullPath=" + Uri.EscapeDataString(@"C:\out\bin\app.dll"), "built");
			// btnOkSrv finishes the build: BuildStatus becomes 1 with one output file.
			s.b.PostBack("btnOkSrv");
			Assert.NotEqual(B + "Build.aspx", s.b.Url.AbsolutePath);
			Assert.Equal("1:1", Db.Scalar("select concat(BuildStatus, ':', (select count(*) from scBuildFile where BuildId = @p0)) from scBuild where IdBuild = @p0", build));
			s.b.Get(B + "Get.aspx?ProjectId=" + s.P + "&BuildId=" + build);
			// Get lists the output file with its relative and local paths, and its id downloads
			// the uploaded content.
			Assert.Equal(@"\bin\app.dll?C:\out\bin\app.dll", string.Join("?", Rows(s.b.Html).Single().Split('?').Skip(1).Take(2)));
			Assert.Equal("built", Download(s.b, "FileId=" + Rows(s.b.Html).Single().Split('?')[0]));
			// A build with no output files is reported on the Get page.
			s.b.Get(B + "Get.aspx?ProjectId=" + s.P + "&BuildId=" + s.Build("empty"));
			Assert.Equal("The build has no output files.", Err(s.b.Html));
		}

		[Fact]
		public void DeploySelectedFilesFromTheServerOrTheClient()
		{
			var s = new Setup("t7_file");
			s.SetFolder();
			// Deploy with two files selected opens File/Deploy, with the server form prefilled
			// from the deploy folder.
			s.Menu("Deploy", s.X + "," + s.Y + ",");
			Assert.Equal("/SourceControl/UI/File/Deploy.aspx", s.b.Path);
			Assert.Equal(s.Folder, Value(s.b.Html, "DeployFromServer1_txtDeployURL"));
			// Finds the checkbox just before y's hidden record; posting it as null unticks y, so
			// only x is deployed.
			string y = Regex.Match(s.b.Html, "name=\"([^\"]*chkFile)\"[^>]*><input type=\"hidden\" class=\"f\" value=\"" + s.Y + "\\?").Groups[1].Value;
			s.b.Post("DeployFromServer1$btnDeploy", y, null);
			Assert.Contains(">done.</span>", s.Progress(p => p.Contains("window.open")));
			Assert.Equal("x of t7_file|", s.Deployed("x.txt") + "|" + s.Deployed("src/y.txt"));
			s.Menu("Deploy", s.X + ",");
			// The rbFrom radio switches to the client form, which is prefilled with the same
			// folder.
			s.b.PostBack("rbFrom$1", "", "rbFrom", "Client");
			Assert.Equal(s.Folder, Value(s.b.Html, "DeployFromClient1_tbDeployURI"));
			// The client form carries one d record per file, shaped name?id*md5.
			string line = Rows(s.b.Html, "d").Single();
			Assert.Equal("x.txt?" + s.X + "*" + Db.Md5("x of t7_file"), line);
			Assert.Equal("x of t7_file", Download(s.b, "FileId=" + s.X));
			// A user with no working folder in the project still gets both forms.
			Db.Scalar("delete from scUserProjectPath where UserId = @p0", s.U);
			s.Menu("Deploy", s.X + ",");
			Assert.Equal(s.Folder, Value(s.b.Html, "DeployFromServer1_txtDeployURL"));
			s.b.PostBack("rbFrom$1", "", "rbFrom", "Client");
			Assert.Equal(s.Folder, Value(s.b.Html, "DeployFromClient1_tbDeployURI"));
		}

		[Fact]
		public void CheckInAndDeployDeploysTheCheckedInRevision()
		{
			var s = new Setup("t7_cid");
			s.SetFolder();
			// x is not checked out, so CheckInDeploy does not reach its page.
			s.Menu("CheckInDeploy", s.X + ",");
			Assert.NotEqual("/SourceControl/UI/File/CheckInAndDeploy.aspx", s.b.Path);
			Db.Scalar("call sp_scFileCheckOut(@p0, @p1, '', @r)", s.X, s.U);
			s.Menu("CheckInDeploy", s.X + ",");
			// The record holds id, relative path, local path and MD5 of the current content.
			Assert.Equal(new[] { s.X + @"?\x.txt?C:\w\t7_cid\x.txt?" + Db.Md5("x of t7_cid") }, Rows(s.b.Html));
			Assert.Contains("<option value=\"-1\">Select Task</option>", s.b.Html);
			// The test uploads the new content itself; btnCheckInSrv then completes the check-in
			// and starts the server deploy from the same page.
			Upload(s.b, "FileId=" + s.X + "&Comment=v2&TaskId=-1", "x v2");
			s.b.Post("btnCheckInSrv", "tbComment", "v2");
			Assert.Equal("/SourceControl/UI/File/CheckInAndDeploy.aspx", s.b.Path);
			s.Progress(p => p.Contains("window.open"));
			Assert.Equal("x v2", s.Deployed("x.txt"));
			Assert.Equal("IN", Db.Scalar("select s.Code from scFile f join scFileStatus s on s.IdFileStatus = f.FileStatusId where f.IdFile = @p0", s.X));
		}

		[Fact]
		public void MainScreenBuildCommandsLeadToTheBuildPages()
		{
			var s = new Setup("t7_menu");
			// Each build command opens its page for the current project.
			foreach (var (command, page) in new[] { ("BuildCreate", "Edit"), ("BuildManage", "Manage"), ("BuildDeploy", "Deploy") })
			{
				s.Menu(command);
				Assert.Equal(B + page + ".aspx?ProjectId=" + s.P, s.b.Path + s.b.Url.Query);
			}
		}
	}
}
