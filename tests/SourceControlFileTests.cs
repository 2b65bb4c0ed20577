/*
 * Exercises the source-control file pages end to end. Each test builds a fresh project with two
 * developers through Setup and adds files by posting to the client upload page. It then drives the
 * Client and UI/File pages through a logged-in Browser and checks the outcome in the database
 * through Db. The static helpers turn what the tests assert on into comparable strings: grid row
 * ids from page HTML, a file's status, owner and revision, and the folder grid's file names from a
 * stored procedure. Tests that act as another developer log in again before going on.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static ProjectTracking.Tests.Site;

namespace ProjectTracking.Tests
{
	/// <summary>
	/// The file jobs of SourceControl. The tests play the ActiveX control over HTTP against
	/// Client/*.aspx (bodies raw deflate) and post the pages back as their scripts would.
	/// </summary>
	public class SourceControlFileTests
	{
		/// <summary>
		/// C prefixes the pages the control calls over HTTP; F prefixes the file pages a user
		/// browses.
		/// </summary>
		const string C = "/SourceControl/Client/", F = "/SourceControl/UI/File/";

		/// <summary>A project with two developers, a and b, whose working folders are C:\w\(tag)(a or b).</summary>
		class Setup
		{
			/// <summary>
			/// P is the project id, Root the id of its folder with no parent, and A and B the user
			/// ids of the two developers.
			/// </summary>
			public int P, Root, A, B;
			/// <summary>
			/// Tag prefixes user names and working folders, so each test's rows and paths differ
			/// from those of the other tests in the shared database.
			/// </summary>
			public string Tag;
			public Setup(string tag)
			{
				Tag = tag;
				P = Db.AddScProject(tag);
				Root = Convert.ToInt32(Db.Scalar("select IdFolder from scFolder where ProjectId = @p0 and ParentId is null", P));
				A = Db.AddDeveloper(Tag + "a", P, Dir("a"));
				B = Db.AddDeveloper(Tag + "b", P, Dir("b"));
			}
			/// <summary>
			/// With tag t5_list, Dir("a") gives C:\w\t5_lista.
			/// </summary>
			public string Dir(string s) => @"C:\w\" + Tag + s;
			/// <summary>Logs developer a or b in, which logs off whoever logged in before (the trial's one seat).</summary>
			public Browser LogIn(string s) => Site.LogIn(Tag + s);
			/// <summary>Adds a file as user a (Client/Upload.aspx with UserId and FullPath); returns its id.</summary>
			public int Add(Browser b, string rel, string text)
			{
				// FullPath is the developer's working folder plus rel, so the server sees a path
				// inside that folder.
				Upload(b, "UserId=" + A + "&FullPath=" + Uri.EscapeDataString(Dir("a") + rel), text);
				// The upload returns no id, so the file is found by project and relative path: for
				// rel \src\y.txt, the folder's RelativePath and the file's Name must join to
				// exactly that string.
				return Convert.ToInt32(Db.Scalar("select IdFile from scFile f join scFolder fo on fo.IdFolder = f.FolderId where fo.ProjectId = @p0 and concat(fo.RelativePath, f.Name) = @p1", P, rel));
			}
			/// <summary>The control's file list (Client/GetFileList.aspx) of user, asked in the session of browser b.</summary>
			public string List(Browser b, int user, string action, string folder = "\\") =>
				Encoding.UTF8.GetString(b.Raw(C + "GetFileList.aspx?UserId=" + user + "&ProjectId=" + P + "&Folder=" + Uri.EscapeDataString(folder) + "&Action=" + action));
		}

		/// <summary>The file ids of a page's grid rows (the inputs of class f).</summary>
		static string Rows(string html) => string.Join(",", Regex.Matches(html, "class=\"f\" value=\"(\\d+)").Cast<Match>().Select(m => m.Groups[1].Value));
		/// <summary>Status code, owner and current revision of a file.</summary>
		static string State(int file) => Convert.ToString(Db.Scalar("select concat(s.Code, ':', ifnull(f.CurrentOwner, ''), ':', f.LatestRevisionId) from scFile f join scFileStatus s on s.IdFileStatus = f.FileStatusId where f.IdFile = @p0", file));
		/// <summary>The file names that the main screen's folder grid gets (sp_scGetFolderDetails, ShowDeleted 0 or 1).</summary>
		static string FolderFiles(int user, int folder, string deleted)
		{
			// The names come from every row of the procedure's result set rather than one scalar,
			// so a reader on its own connection is used; the name is the fourth column (index 3).
			using (var c = new MySqlConnector.MySqlConnection("Server=127.0.0.1;Port=3307;Database=ProjectTracking;Uid=pt;Pwd=pt"))
			{
				c.Open();
				var cmd = new MySqlConnector.MySqlCommand("call sp_scGetFolderDetails(@p0, @p1, @p2)", c);
				cmd.Parameters.AddWithValue("@p0", user);
				cmd.Parameters.AddWithValue("@p1", folder);
				cmd.Parameters.AddWithValue("@p2", deleted);
				var r = cmd.ExecuteReader();
				var names = new System.Collections.Generic.List<string>();
				while (r.Read()) names.Add(r.GetString(3));
				// An empty folder gives "".
				return string.Join(",", names);
			}
		}
		static void CheckOut(int file, int user) => Db.Scalar("call sp_scFileCheckOut(@p0, @p1, '', @r)", file, user);
		/// <summary>The HTTP status that the control gets for an upload of body in the session of browser b.</summary>
		static int UploadStatus(Browser b, string query, byte[] body)
		{
			// Posts the body itself instead of using Upload so that the status code can be
			// asserted; sharing b's cookie container runs the request in b's session, and .Result
			// blocks until the response arrives.
			using (var h = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { CookieContainer = b.Cookies }))
				return (int)h.PostAsync(Browser.Root + C + "Upload.aspx?" + query, new System.Net.Http.ByteArrayContent(body)).Result.StatusCode;
		}

		/// <summary>
		/// Each list line is id?relative path?full local path?MD5 of the content, ended by "\n";
		/// files in subfolders are included.
		/// </summary>
		[Fact]
		public void GetFileListListsTheFilesOfEachActionRecursively()
		{
			var s = new Setup("t5_list");
			var a = s.LogIn("a");
			int x = s.Add(a, @"\x.txt", "x"), y = s.Add(a, @"\src\y.txt", "y");
			Assert.Equal(x + @"?\x.txt?" + s.Dir("a") + @"\x.txt?" + Db.Md5("x") + "\n" + y + @"?\src\y.txt?" + s.Dir("a") + @"\src\y.txt?" + Db.Md5("y") + "\n", s.List(a, s.A, "GET"));
			Assert.Equal(s.List(a, s.A, "GET"), s.List(a, s.A, "CO"));
			Assert.Equal(s.List(a, s.A, "GET"), s.List(a, s.A, "DEL"));
			// CI and UCO list nothing while nothing is checked out, and an unknown action lists
			// nothing.
			Assert.Equal("", s.List(a, s.A, "CI") + s.List(a, s.A, "UCO") + s.List(a, s.A, "XX"));
			// Only the session's own user gets a list: not another user's, and nothing without a log-in.
			Assert.Equal("", s.List(a, s.B, "GET"));
			// Without a log-in the request ends on the login page, recognised by its LoginBtn
			// input.
			Assert.Contains("name=\"LoginBtn\"", s.List(new Browser(), s.A, "GET"));
			var b = s.LogIn("b");
			// The project can be named by Tag through Project instead of ProjectId; Folder=%5Csrc
			// limits the list to \src, and the full path uses b's own working folder.
			Assert.Equal(y + @"?\src\y.txt?" + s.Dir("b") + @"\src\y.txt?" + Db.Md5("y") + "\n",
				b.Get(C + "GetFileList.aspx?UserId=" + s.B + "&Project=" + s.Tag + "&Folder=%5Csrc&Action=GET"));
		}

		[Fact]
		public void DownloadSendsTheStoredRevisionToTheSessionOrAnAutoLogIn()
		{
			var s = new Setup("t5_down");
			var a = s.LogIn("a");
			// The content holds CR LF and a non-ASCII character, so the round trip shows the bytes
			// come back unchanged.
			int x = s.Add(a, @"\x.txt", "exact bytes\r\n\u00e9");
			Assert.Equal("exact bytes\r\n\u00e9", Download(a, "FileId=" + x));
			object rev = Db.Scalar("select LatestRevisionId from scFile where IdFile = @p0", x);
			// type=auto logs a fresh Browser in from the query string, with usr the user name and
			// pwd the MD5 of the password.
			Assert.Equal("exact bytes\r\n\u00e9", Download(new Browser(), "RevisionId=" + rev + "&type=auto&usr=" + s.Tag + "a&pwd=" + Db.Md5("pw")));
			Assert.Contains("name=\"LoginBtn\"", Encoding.UTF8.GetString(new Browser().Raw(C + "Download.aspx?FileId=" + x)));
			// An unknown revision id yields no content.
			Assert.Null(Download(a, "RevisionId=999999"));
		}

		[Fact]
		public void UploadAddsFilesInsideTheWorkingFolderAndStoresBuildOutput()
		{
			var s = new Setup("t5_up");
			var a = s.LogIn("a");
			// A path outside the working folder, the upload marked "size differs", and a user id
			// other than the session's each store nothing, as the count of zero files below shows.
			Upload(a, "UserId=" + s.A + "&FullPath=" + Uri.EscapeDataString(@"D:\elsewhere\x.txt"), "outside");
			Upload(a, "UserId=" + s.A + "&FullPath=" + Uri.EscapeDataString(s.Dir("a") + @"\bad.txt"), "size differs", 1);
			// With these size and MD5 parameters the page answers 500 instead of storing the three
			// zero bytes.
			Assert.Equal(500, UploadStatus(a, "UserId=" + s.A + "&FullPath=" + Uri.EscapeDataString(s.Dir("a") + @"\bad.txt") + "&FileSize=3&FileSizeCompressed=4&MD5=" + Db.Md5("bad"), new byte[3]));
			// A user id other than the session's stores nothing.
			Upload(a, "UserId=" + s.B + "&FullPath=" + Uri.EscapeDataString(s.Dir("b") + @"\theirs.txt"), "theirs");
			Assert.Equal(0, Convert.ToInt32(Db.Scalar("select count(*) from scFile f join scFolder fo on fo.IdFolder = f.FolderId where fo.ProjectId = @p0", s.P)));
			Assert.Equal("", s.List(a, s.A, "GET"));
			int x = s.Add(a, @"\lib\x.txt", "in");
			// A new file is IN, has no owner, and its latest revision is its highest revision id.
			Assert.Equal("IN::" + Db.Scalar("select max(IdRevision) from scRevision where FileId = @p0", x), State(x));
			// Random(5) gives the same 20,000,000 bytes on every run; Base64 makes them
			// ceil(20000000/3)*4 = 26,666,668 characters, which must come back whole.
			var random = new byte[20000000];
			new Random(5).NextBytes(random);
			string big = Convert.ToBase64String(random);
			Assert.Equal(big, Download(a, "FileId=" + s.Add(a, @"\big.txt", big)));
			// Creates build b1 with output folder C:\out and reads its id from @r through the
			// trailing select.
			int build = Convert.ToInt32(Db.Scalar(@"call sp_scBuildInsert(@p0, 'b1', '', '', 'C:\\out', 0, @r); select @r", s.P));
			string q = "UserId=" + s.A + "&BuildId=" + build + "&BuildFolder=" + Uri.EscapeDataString(@"C:\out");
			// With BuildId and BuildFolder the upload becomes build output, stored under its path
			// relative to C:\out, bin\app.dll.
			Upload(a, q + "&FullPath=" + Uri.EscapeDataString(@"C:\out\bin\app.dll"), "binary");
			object rev = Db.Scalar(@"select RevisionId from scBuildFile where BuildId = @p0 and RelativePath = 'bin\\app.dll'", build);
			Assert.Equal("binary", Download(a, "RevisionId=" + rev));
			// Init=1 with an empty body answers 200 and clears the build's stored files.
			Assert.Equal(200, UploadStatus(a, q + "&Init=1", new byte[0]));
			Assert.Equal(0, Convert.ToInt32(Db.Scalar("select count(*) from scBuildFile where BuildId = @p0", build)));
		}

		[Fact]
		public void AddListsTheChosenFilesAndAddRecursiveOnlyTheAddableOnes()
		{
			var s = new Setup("t5_add");
			var a = s.LogIn("a");
			a.Get(F + "Add.aspx");
			// The page writes the session user's id into a hidden input for its script.
			Assert.Contains("<INPUT type=hidden id=UserId value=" + s.A + ">", a.Html);
			string one = s.Dir("a") + @"\one.txt", two = s.Dir("a") + @"\two.txt";
			// Posts back as the page script would, with the chosen paths joined by "\n" in
			// lblFilesToAdd.
			a.PostBack("btnAddSrv", "", "lblFilesToAdd", one + "\n" + two + "\n");
			// Fires the grid postback target found in the rendered HTML and then Remove; only
			// one.txt is left listed.
			a.PostBack(Regex.Match(a.Html, @"__doPostBack\(&#39;(dgFiles\$ctl02\$ctl00)").Groups[1].Value);
			a.Post("btnRemove");
			Assert.Equal(new[] { one }, Regex.Matches(a.Html, "class=\"path\">([^<]*)").Cast<Match>().Select(m => m.Groups[1].Value));
			Upload(a, "UserId=" + s.A + "&FullPath=" + Uri.EscapeDataString(one), "1");
			Assert.Contains(@"?\one.txt?" + one + "?", s.List(a, s.A, "GET"));
			a.Get(F + "AddRecursive.aspx?FolderId=" + s.Root);
			// Of the three lines, one.txt is already stored and D:\x\o.txt lies outside the
			// working folder, so only new\n.txt is offered.
			a.Post(null, "ihFileListRaw", one + "\r\n" + s.Dir("a") + @"\new\n.txt" + "\r\n" + @"D:\x\o.txt" + "\r\n");
			Assert.Equal(s.Dir("a") + @"\new\n.txt", string.Join(",", Regex.Matches(a.Html, "class=\"path\">([^<]*)").Cast<Match>().Select(m => m.Groups[1].Value)));
			Assert.Contains("id=\"btnOk\"", a.Html);
			a.Post(null, "ihFileListRaw", s.Dir("a") + @"\new\n.txt" + "\r\n" + s.Dir("a") + @"\new\m.txt" + "\r\n");
			// Two new files in one folder give two folder labels that begin with the working
			// folder.
			Assert.Equal(2, Regex.Matches(a.Html, "lblFolder[^>]*>" + Regex.Escape(s.Dir("a"))).Count);
			a.Post(null, "ihFileListRaw", one);
			// A single path with no line break ends in the page's error text.
			Assert.StartsWith("Length cannot be less than zero.", Err(a.Html));
		}

		[Fact]
		public void CheckOutGivesTheFilesToTheUserAndNeverOffersAFileOfAnother()
		{
			var s = new Setup("t5_co");
			var a = s.LogIn("a");
			int x = s.Add(a, @"\x.txt", "x"), y = s.Add(a, @"\y.txt", "y");
			a.Get(F + "CheckOut.aspx?FileList=" + x + "," + y);
			// Each of the two files is shown under the working folder root.
			Assert.Equal(2, Regex.Matches(a.Html, Regex.Escape("class=\"root\">" + s.Dir("a") + "<")).Count);
			a.Get(F + "CheckOut.aspx?FileList=" + x);
			Assert.Contains("class=\"root\">" + s.Dir("a") + "<", a.Html);
			// hCheckedOut carries the ids the control reports as fetched; after the postback x is
			// OUT to user a.
			a.PostBack("btnCheckOutSrv", "", "hCheckedOut", x.ToString(), "tbComment", "mine");
			Assert.StartsWith("OUT:" + s.A + ":", State(x));
			// CI now lists x for a.
			Assert.StartsWith(x + "?", s.List(a, s.A, "CI"));
			var b = s.LogIn("b");
			// b's CO list and check-out page offer y but never x, which is out to a.
			Assert.StartsWith(y + "?", s.List(b, s.B, "CO"));
			Assert.DoesNotContain(x + "?", s.List(b, s.B, "CO"));
			b.Get(F + "CheckOut.aspx?FileList=" + x + "," + y);
			Assert.Equal(y.ToString(), Rows(b.Html));
			// Posting both ids anyway checks out y, reports the failure, and leaves x with a.
			b.PostBack("btnCheckOutSrv", "", "hCheckedOut", x + "," + y);
			Assert.Contains("Some of the files couldn't be checked-out.", b.Html);
			Assert.StartsWith("OUT:" + s.A + ":", State(x));
			Assert.StartsWith("OUT:" + s.B + ":", State(y));
			// Only the user who checked a file out checks it in or undoes the check-out.
			Upload(b, "FileId=" + x + "&Comment=&TaskId=-1", "not mine");
			Upload(b, "FileId=" + x + "&NotChanged=1", "");
			Assert.StartsWith("OUT:" + s.A + ":", State(x));
			a = s.LogIn("a");
			// A name containing & is HTML-encoded in the grid text.
			a.Get(F + "CheckOut.aspx?FileList=" + s.Add(a, @"\r&d.txt", "z"));
			Assert.Contains(@">\r&amp;d.txt<input type=""hidden"" class=""f"" value=""", a.Html);
		}

		[Fact]
		public void CheckInMakesANewRevisionWhoseDownloadIsTheUploadedBytes()
		{
			var s = new Setup("t5_ci");
			var a = s.LogIn("a");
			int x = s.Add(a, @"\x.txt", "v1");
			// Checking in a file that is not checked out is refused, so the download still gives
			// v1.
			Upload(a, "FileId=" + x + "&Comment=not%20held&TaskId=-1", "refused");
			Assert.Equal("v1", Download(a, "FileId=" + x));
			CheckOut(x, s.A);
			var b = s.LogIn("b");
			b.Get(F + "CheckIn.aspx?FileList=" + x);
			// b is sent away from the check-in page of a file that is out to a.
			Assert.NotEqual(F + "CheckIn.aspx", b.Path);
			a = s.LogIn("a");
			// Creates a category, a task and an assignment of that task to user a, returning the
			// task id through last_insert_id, so that the check-in page offers the task.
			object task = Db.Scalar("insert into tmCategory(ProjectId, Description) values(@p0, 'c'); insert into tmTask(CategoryId, TaskTypeId, TaskStatusId, TaskPriorityId, TaskName, CreatedOn, LastUpdate) values(last_insert_id(), 1, 1, 1, 't5 task', now(), now()); insert into tmTaskAssignment values(last_insert_id(), @p1, now()); select last_insert_id()", s.P, s.A);
			a.Get(F + "CheckIn.aspx?FileList=" + x);
			Assert.Equal(x.ToString(), Rows(a.Html));
			Assert.Contains("<option value=\"" + task + "\">t5 task</option>", a.Html);
			// The control uploads the content with comment and task first, then the page posts
			// back and redirects away.
			Upload(a, "Comment=second&TaskId=" + task + "&FileId=" + x, "v2 \u00fc");
			a.Post("btnCheckInSrv", "tbComment", "second", "TaskChooser1$cboTask", task.ToString());
			Assert.NotEqual(F + "CheckIn.aspx", a.Path);
			Assert.Equal("v2 \u00fc", Download(a, "FileId=" + x));
			Assert.Equal("IN::" + Db.Scalar("select max(IdRevision) from scRevision where FileId = @p0", x), State(x));
			// The check-in is logged in scFileHistory with its comment and task, and copied to the
			// task as a FILE comment.
			Assert.Equal("second:" + task, Db.Scalar("select concat(Comment, ':', TaskId) from scFileHistory where FileId = @p0 and ActionCode = 'CI'", x));
			Assert.Equal("second", Db.Scalar("select Comment from tmTaskComment where TaskId = @p0 and CommentTypeCode = 'FILE'", task));
			int y = s.Add(a, @"\y.txt", "y"), z = s.Add(a, @"\z.txt", "z");
			CheckOut(y, s.A);
			CheckOut(z, s.A);
			a.Get(F + "CheckIn.aspx?FileList=" + y + "," + z);
			// A check-in of two files shows each under the working folder root.
			Assert.Equal(2, Regex.Matches(a.Html, Regex.Escape("class=\"root\">" + s.Dir("a") + "<")).Count);
		}

		[Fact]
		public void UndoCheckOutRestoresThePreviousState()
		{
			var s = new Setup("t5_uco");
			var a = s.LogIn("a");
			int x = s.Add(a, @"\d\x.txt", "v1");
			string before = State(x);
			CheckOut(x, s.A);
			// Undo by folder lists x although it lies in \d, below the root.
			a.Get(F + "UndoCheckOut.aspx?FolderId=" + s.Root);
			Assert.Equal(x.ToString(), Rows(a.Html));
			Assert.Contains("class=\"root\">" + s.Dir("a") + "<", a.Html);
			// Undo restores exactly the state string taken before the check-out, revision
			// included.
			a.PostBack("btnUndoCheckOutSrv", "", "hFileSelection", x.ToString());
			Assert.Equal(before, State(x));
			CheckOut(x, s.A);
			// An upload with NotChanged=1 and an empty body also undoes the check-out and keeps
			// v1.
			a.Raw(C + "Upload.aspx?FileId=" + x + "&NotChanged=1", new byte[0]);
			Assert.Equal(before, State(x));
			Assert.Equal("v1", Download(a, "FileId=" + x));
		}

		[Fact]
		public void GetLatestVersionListsTheFilesNotCheckedOutByTheUser()
		{
			var s = new Setup("t5_get");
			var a = s.LogIn("a");
			int x = s.Add(a, @"\x.txt", "x"), y = s.Add(a, @"\s\y.txt", "y");
			CheckOut(y, s.A);
			// Choosing files by list, by folder or by whole project each yields only x, because y
			// is checked out to a.
			foreach (string q in new[] { "FileList=" + x + "," + y, "FolderId=" + s.Root, "ProjectId=" + s.P })
			{
				a.Get(F + "GetLatestVersion.aspx?" + q);
				Assert.Equal(x.ToString(), Rows(a.Html));
			}
			Assert.Contains("class=\"root\">" + s.Dir("a") + "<", a.Html);
			a.Get(F + "GetLatestVersion.aspx?FileList=1,x");
			// A non-numeric id in FileList shows the .NET number parsing error text.
			Assert.Equal("Input string was not in a correct format.", Err(a.Html));
		}

		[Fact]
		public void HistoryShowsTheRevisionsAndRollsBackToOne()
		{
			var s = new Setup("t5_hist");
			var a = s.LogIn("a");
			int x = s.Add(a, @"\x.txt", "v1");
			CheckOut(x, s.A);
			// This upload with a comment is the check-in of v2.
			Upload(a, "FileId=" + x + "&Comment=two&TaskId=-1", "v2");
			a.Get(F + "History.aspx?FileId=" + x);
			Assert.Contains("<span id=\"Label10\">\\x.txt</span>", a.Html);
			Assert.Contains("id=\"tbDiffToolParams\" type=\"hidden\" value=\"&quot;%1&quot; &quot;%2&quot;\"", a.Html);
			// Each history row's input value is id?x_vN.txt, and its rollback link carries a
			// revision id.
			var rows = Regex.Matches(a.Html, "class=\"f\" value=\"\\d+\\?(x_v\\d\\.txt)\".*?Rollback=(\\d+)", RegexOptions.Singleline).Cast<Match>().ToArray();
			Assert.Equal("x_v2.txt,x_v1.txt,x_v1.txt", string.Join(",", rows.Select(m => m.Groups[1].Value)));
			// The third row, an x_v1 entry, is the rollback target.
			a.Get(F + "History.aspx?FileId=" + x + "&Rollback=" + rows[2].Groups[2].Value);
			// A successful rollback redirects to the plain history URL and makes v1 the latest
			// again.
			Assert.Equal(F + "History.aspx?FileId=" + x, a.Path + a.Url.Query);
			Assert.Equal("v1", Download(a, "FileId=" + x));
			// An unknown revision fails with the rollback message.
			a.Get(F + "History.aspx?FileId=" + x + "&Rollback=999999");
			Assert.Equal("An error occurred while rolling back.", Err(a.Html));
			int y = s.Add(a, @"\y.txt", "y1");
			CheckOut(y, s.A);
			Upload(a, "FileId=" + y + "&Comment=two&TaskId=-1", "y2");
			object y1 = Db.Scalar("select min(IdRevision) from scRevision where FileId = @p0", y);
			// Rolling x back to a revision of y fails too and leaves y at y2.
			a.Get(F + "History.aspx?FileId=" + x + "&Rollback=" + y1);
			Assert.Equal("An error occurred while rolling back.", Err(a.Html));
			Assert.Equal("y2", Download(a, "FileId=" + y));
			Db.AddUser(s.Tag + "x");
			// A user made with AddUser rather than AddDeveloper asks for the rollback directly; y
			// still downloads as y2.
			Site.LogIn(s.Tag + "x").Get(F + "History.aspx?FileId=" + y + "&Rollback=" + y1);
			Assert.Equal("y2", Download(s.LogIn("a"), "FileId=" + y));
		}

		[Fact]
		public void FindListsMatchesAndActsOnTheChosenFiles()
		{
			var s = new Setup("t5_find");
			var a = s.LogIn("a");
			int x = s.Add(a, @"\k\x.cs", "x"), y = s.Add(a, @"\k\y.cs", "y");
			a.Get(F + "Find.aspx?FileFilter=" + Uri.EscapeDataString(@"\k\"));
			// The FileFilter query fills the filter box.
			Assert.Contains("value=\"\\k\\\"", a.Html);
			a.Post("btnFind", "chkFileName", "on");
			// With chkFileName on, btnFind lists the files matching \k\ in id order, x then y.
			Assert.Equal(x + "," + y, string.Join(",", Regex.Matches(a.Html, "IdFile=\"(\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value)));
			a.Post("btnHistory", "hFileSelection", x + "," + y);
			// History needs exactly one selected file.
			Assert.Equal("Select one file only.", Err(a.Html));
			// Check-out with one selected id moves to CheckOut.aspx showing that file.
			a.Post("btnCheckOut", "hFileSelection", y.ToString());
			Assert.Equal(F + "CheckOut.aspx", a.Path);
			Assert.Equal(y.ToString(), Rows(a.Html));
		}

		[Fact]
		public void RemovedFilesNoLongerListUnlessDeletedFilesAreShown()
		{
			var s = new Setup("t5_rm");
			var a = s.LogIn("a");
			int x = s.Add(a, @"\r\x.txt", "x"), y = s.Add(a, @"\r\y.txt", "y");
			a.Get(F + "Remove.aspx?FileList=" + x + "," + y);
			Assert.Equal(x + "," + y, Rows(a.Html));
			// btnOk without chkFromDB marks x deleted: it leaves the GET list, and the folder grid
			// shows it only when deleted files are shown.
			a.Post("btnOk", "hFileSelection", x.ToString());
			Assert.NotEqual(F + "Remove.aspx", a.Path);
			Assert.DoesNotContain(x + "?", s.List(a, s.A, "GET"));
			int folder = Convert.ToInt32(Db.Scalar("select FolderId from scFile where IdFile = @p0", x));
			Assert.Equal("y.txt", FolderFiles(s.A, folder, "0"));
			Assert.Equal("x.txt,y.txt", FolderFiles(s.A, folder, "1"));
			a.Get(F + "Remove.aspx?FolderId=" + folder);
			Assert.Equal(y.ToString(), Rows(a.Html));
			// With chkFromDB on, the row is gone from scFile.
			a.Post("btnOk", "hFileSelection", y.ToString(), "chkFromDB", "on");
			Assert.Null(Db.Scalar("select IdFile from scFile where IdFile = @p0", y));
			int many = Convert.ToInt32(Db.Scalar("select FolderId from scFile where IdFile = @p0", s.Add(a, @"\many\m0.txt", "m")));
			a.Get(F + "Remove.aspx?FolderId=" + many);
			// Makes folder \many\ hold m0 plus 800 copies from seq_1_to_800, 801 files, each with
			// DataFileId set to its own id.
			Db.Scalar(@"insert into scFile(FolderId, Name, FileStatusId, LatestRevisionId) select f.FolderId, concat('m', q.seq, '.txt'), f.FileStatusId, f.LatestRevisionId
				from seq_1_to_800 q join scFile f on f.FolderId = @p0; update scFile set DataFileId = IdFile where FolderId = @p0", many);
			string all = Row("select group_concat(IdFile) from scFile where FolderId = @p0", many);
			// The 801 comma-joined ids exceed 3000 characters, so the selection posted below is
			// long.
			Assert.True(all.Length > 3000);
			a.Post("btnOk", "hFileSelection", all);
			// Removing all 801 at once marks every one deleted: all are listed when deleted files
			// are shown and none otherwise.
			Assert.Equal(801, FolderFiles(s.A, many, "1").Split(',').Length);
			Assert.Equal("", FolderFiles(s.A, many, "0"));
		}

		[Fact]
		public void MainScreenToolbarAndMenuLeadToTheFilePages()
		{
			var s = new Setup("t5_main");
			var a = s.LogIn("a");
			int x = s.Add(a, @"\x.txt", "x");
			foreach (var (button, page) in new[] { ("ibCheckOut", "CheckOut.aspx"), ("ibGetLatest", "GetLatestVersion.aspx"), ("ibRemove", "Remove.aspx") })
			{
				a.Get("/SourceControl/UI/scMainFull.aspx");
				// Each image button posts its .x and .y click coordinates with the selected ids in
				// hFileSel (trailing comma), and lands on the matching page showing that file.
				a.Post(null, "ucMain$hFileSel", x + ",", "ucMain$" + button + ".x", "1", "ucMain$" + button + ".y", "1");
				Assert.Equal(F + page, a.Path);
				Assert.Equal(x.ToString(), Rows(a.Html));
			}
			a.Get("/SourceControl/UI/scMainFull.aspx");
			// The menu posts its command name in hMenuCommand; History opens with the single file
			// id in its query.
			a.Post("ucMain$btnMenu", "ucMain$hFileSel", x + ",", "ucMain$Menu$hMenuCommand", "History");
			Assert.Equal(F + "History.aspx?FileId=" + x, a.Path + a.Url.Query);
		}
	}
}
