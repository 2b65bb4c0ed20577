/*
 * Drives the SourceControl web screens through a scripted Browser and checks both the returned
 * HTML and the database rows behind them. Each test builds its own project through Setup, which
 * creates the project, reads back its root folder and adds a developer named after the project.
 * Open then logs that developer in and loads the SourceControl entry, which lands on the main
 * screen. The static helpers post the main screen's hidden fields the way its scripts do (Menu,
 * Select) and scrape the answers with regular expressions (Rows, Tree, Caption). Every project and
 * user name in these tests starts with t4_.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;
using static ProjectTracking.Tests.Site;

namespace ProjectTracking.Tests
{
	/// <summary>
	/// The SourceControl main screen (folder tree, contents grid, toolbar and menu), the
	/// project choice, the local working folder, the folder pages and the client endpoints.
	/// </summary>
	public class SourceControlBrowseTests
	{
		/// <summary>
		/// SC is the application-relative root of SourceControl; Main is the path that every return
		/// to the main screen is compared with through Browser.Path.
		/// </summary>
		const string SC = "/SourceControl/", Main = SC + "UI/scMainFull.aspx";

		/// <summary>A project (with its root folder, as sp_scProjectInsert makes it) and a user holding role in it.</summary>
		class Setup
		{
			/// <summary>
			/// P is the project id, Root the id of its parentless folder and U the developer's user
			/// id; tests pass them to database helpers and to posted fields.
			/// </summary>
			public int P, Root, U;
			public string Name;
			/// <summary>
			/// Passing null for localFolder is how the test for a missing working folder starts;
			/// role 2 is used to check the page rights.
			/// </summary>
			public Setup(string name, int role = 1, string localFolder = @"C:\w\t4")
			{
				Name = name;
				P = Db.AddScProject(name);
				Root = Convert.ToInt32(Db.Scalar("select IdFolder from scFolder where ProjectId = @p0 and ParentId is null", P));
				U = Db.AddDeveloper(name, P, localFolder, role);
			}
			public Browser Open()
			{
				// The developer was added under the project's own name, so logging in with Name
				// acts as that user.
				var b = LogIn(Name);
				b.Get(SC);
				return b;
			}
			public int Folder(string path) => Convert.ToInt32(Db.Scalar("call sp_scFolderInsert(@p0, @p1, null, @r); select @r", P, path));
		}

		/// <summary>A file of 1234 bytes with one revision and a check-out in its history; owner set = checked out.</summary>
		static int File(int folder, string name, int? owner = null, bool deleted = false) => Convert.ToInt32(Db.Scalar(@"
			insert into scFile(FolderId, Name, FileStatusId, CurrentOwner, Deleted) values(@p0, @p1, if(@p2 is null, 1, 2), @p2, @p3);
			set @f = last_insert_id();
			insert into scRevision(FileId, OriginalSize, CompressedSize, TimeStamp) values(@f, 1234, 600, '2026-01-02 03:04:05');
			update scFile set DataFileId = @f, LatestRevisionId = last_insert_id() where IdFile = @f;
			insert into scFileHistory(FileId, ActionCode, UserId, TimeStamp) values(@f, 'CO', @p2, now()); select @f", folder, name, owner, deleted));

		/// <summary>
		/// Sets the menu's hidden command field and posts back through btnMenu with an empty event
		/// argument; extra name/value pairs such as ucMain$hFileSel carry the selection as a
		/// comma-terminated id list like "12,".
		/// </summary>
		static string Menu(Browser b, string command, params string[] fields) =>
			b.PostBack("ucMain$btnMenu", "", new[] { "ucMain$Menu$hMenuCommand", command }.Concat(fields).ToArray());

		/// <summary>Clicks a folder in the tree as ft_sel does: hSel, the track log, a plain submit.</summary>
		static string Select(Browser b, int folder) => b.Post(null, "ucMain$FolderTree1$hSel", folder.ToString(), "ucMain$FolderTree1$hTrack", "s" + folder + ",");

		/// <summary>The grid rows as "name|type|size|status|owner|modified|last action" ("" for an empty cell).</summary>
		static string[] Rows(string html) => Regex.Matches(html, "<span id=\"dgr\\d+\"[^>]*>([^<]*)</span></td>((?:<td>[^<]*</td>)+)").Cast<Match>()
			.Select(m => m.Groups[1].Value + Regex.Replace(Regex.Replace(m.Groups[2].Value, "<td>(&nbsp;)?", "|"), "</td>", "")).ToArray();

		/// <summary>
		/// Keeps only the trimmed text of each node whose onclick calls ft_sel, in the order the
		/// tree renders it, giving strings such as "Root,Src,Lib".
		/// </summary>
		static string Tree(string html) => string.Join(",", Regex.Matches(html, "onclick='ft_sel\\((\\d+)\\)'[^>]*>([^<]*)<").Cast<Match>().Select(m => m.Groups[2].Value.Trim()));

		/// <summary>
		/// The HTML-decoded text of the element whose id ends in lblCaption, or "" if there is
		/// none; the main screen shows the working folder path there, or "!" when none is set.
		/// </summary>
		static string Caption(string html) => WebUtility.HtmlDecode(Regex.Match(html, "lblCaption\"[^>]*>([^<]*)<").Groups[1].Value);

		[Fact]
		public void SourceControlOpensOnTheMainScreenAndAUserWithoutThePageRightIsRefused()
		{
			// Role 2 is enough to open the main screen but not Folder/Create.aspx.
			var s = new Setup("t4_open", role: 2);
			var b = s.Open();
			Assert.Equal(Main, b.Path);
			// The plain scMain.aspx also ends on the full main screen.
			b.Get(SC + "UI/scMain.aspx");
			Assert.Equal(Main, b.Path);
			// The tree's root node shows the text Root and carries the project name as its title.
			Assert.Contains("title='t4_open'>Root<", b.Html);
			b.Get(SC + "UI/Folder/Create.aspx");
			Assert.Equal("/Authentication/Common/NotAllowed.aspx", b.Path);
			// A user given no project role is refused at the SourceControl entry itself.
			Db.AddUser("t4_stranger");
			b = LogIn("t4_stranger");
			b.Get(SC);
			Assert.Equal("/Authentication/Common/NotAllowed.aspx", b.Path);
		}

		[Fact]
		public void ProjectSelectListsTheUsersProjectsAndGoesBackToTheMainScreen()
		{
			var s = new Setup("t4_select");
			Db.AddScProject("t4_select_other");
			int first = Db.AddScProject("t4_sel");
			// The user gets a role in a second project; t4_select_other gets none, so it must not
			// be listed.
			Db.Scalar("insert into atUserRole(UserId, ProjectId, RoleId) values(@p0, @p1, 1)", s.U, first);
			var b = s.Open();
			// The main screen opens on t4_sel, which the Select page then shows as the selected
			// option.
			Assert.Contains("title='t4_sel'>Root<", b.Html);
			Menu(b, "ProjectSelect");
			Assert.Equal(SC + "UI/Project/Select.aspx", b.Path);
			Assert.Matches("<option selected=\"selected\" value=\"" + first + "\">t4_sel</option>", b.Html);
			Assert.DoesNotContain("t4_select_other", b.Html);
			// Choosing the setup project returns to the main screen showing that project.
			b.Post("btnOk", "ddlProjects", s.P.ToString());
			Assert.Equal(Main, b.Path);
			Assert.Contains("title='t4_select'>Root<", b.Html);
		}

		[Fact]
		public void FileCommandsWithoutALocalFolderGoToNoProjectFolderWhichLeadsToSettingIt()
		{
			var s = new Setup("t4_local", localFolder: null);
			int f = File(s.Root, "a.txt");
			var b = s.Open();
			Assert.Equal("!", Caption(b.Html));
			// CheckOut with a file selected is diverted to NoProjectFolder before its own page
			// opens.
			Menu(b, "CheckOut", "ucMain$hFileSel", f + ",");
			Assert.Equal(SC + "UI/NoProjectFolder.aspx", b.Path);
			b.Get(Main);
			// Image buttons post their click coordinates as name.x and name.y, which is how the
			// Add toolbar button is pressed here.
			b.Post(null, "ucMain$ibAdd.x", "1", "ucMain$ibAdd.y", "1");
			Assert.Equal(SC + "UI/NoProjectFolder.aspx", b.Path);
			b.PostBack("LinkButton1");
			Assert.Equal(SC + "UI/Project/SetLocalFolder.aspx?IdProject=" + s.P, b.Path + b.Url.Query);
			// A blank path is rejected: the page stays and no root path is stored.
			b.Post("btnOk", "tbRootPath", "  ");
			Assert.Contains("SetLocalFolder.aspx", b.Path);
			Assert.Null(Db.Scalar("select RootPath from scUserProjectPath where UserId = @p0", s.U));
			b.Post("btnOk", "tbRootPath", @"D:\work\local");
			Assert.Equal(Main, b.Path);
			// The caption adds a trailing backslash, while the SetLocalFolder page shows the path
			// as typed: D:\work\local becomes D:\work\local\.
			Assert.Equal(@"D:\work\local\", Caption(b.Html));
			Menu(b, "SetLocalFolder");
			Assert.Contains(@"value=""D:\work\local""", b.Html);
			b.Get(Main);
			// Once a folder is set, the same CheckOut reaches its own page.
			Menu(b, "CheckOut", "ucMain$hFileSel", f + ",");
			Assert.Equal(SC + "UI/File/CheckOut.aspx", b.Path);
		}

		[Fact]
		public void TheTreeShowsTheFoldersAndTheGridTheSelectedFoldersContents()
		{
			var s = new Setup("t4_browse");
			// Src gets a child folder and three files: one checked out by the developer, one
			// checked in and one deleted.
			int src = s.Folder(@"\Src\");
			s.Folder(@"\Src\Lib\");
			File(src, "a.cs", s.U);
			File(src, "b.cs");
			File(src, "gone.cs", deleted: true);
			var b = s.Open();
			// The tree renders every folder, including Lib under the still collapsed Src node.
			Assert.Equal("Root,Src,Lib", Tree(b.Html));
			Assert.Contains("function ft_tgl(IdFolder)", b.Html);
			Assert.Contains("function ft_sel(IdFolder)", b.Html);
			Assert.Matches("id='ftfe" + src + "' expanded='0' onclick='ft_tgl\\(" + src + "\\)' src='/ProjectTracking/gfx/tree/p.gif'", b.Html);
			// The expander image is served as a plain file.
			Assert.Equal(43, new Browser().Raw("/gfx/tree/p.gif").Length);
			Select(b, src);
			// The caption is the working folder followed by the selected folder's relative path:
			// C:\w\t4 plus \Src\ gives C:\w\t4\Src\.
			Assert.Equal(@"C:\w\t4\Src\", Caption(b.Html));
			Assert.Contains(">Test<", b.Html);
			// Subfolders come before files, and empty cells come out as blank fields. The deleted
			// file is left out by default. The checked-out file shows OUT and its owner, whose
			// name is the Setup name.
			Assert.Equal("Lib|Folder|||||\na.cs|File|1234|OUT|t4_browse|01/02/2026 03:04:05|Checked out\nb.cs|File|1234|IN||01/02/2026 03:04:05|Checked out", string.Join("\n", Rows(b.Html)));
			// A track entry prefixed t, posted without hSel, toggles Src open, and the next render
			// marks it expanded='1'; Select uses the s prefix instead.
			b.Post(null, "ucMain$FolderTree1$hTrack", "t" + src + ",");
			Assert.Contains("id='ftfe" + src + "' expanded='1'", b.Html);

			b = LogIn(s.Name);
			// With the SourceControlPreferences cookie set to ShowDeletedFiles=True, the grid also
			// lists deleted files with status DEL; the cookie is added before the first page of a
			// fresh login.
			b.Cookies.Add(new Uri(Browser.Root), new Cookie("SourceControlPreferences", "ShowDeletedFiles=True"));
			b.Get(SC);
			Select(b, src);
			Assert.Contains("gone.cs|File|1234|DEL", string.Join("\n", Rows(b.Html)));
		}

		[Fact]
		public void SelectedRowsStartTheToolbarAndMenuCommands()
		{
			var s = new Setup("t4_grid");
			int dir = s.Folder(@"\Dir\");
			int a = File(s.Root, "a.txt"), b2 = File(s.Root, "b.txt");
			File(dir, "c.txt");
			var b = s.Open();
			Assert.Equal(Main, b.Path);
			// Rows toggle through ToggleRow with a zero-based index: Dir is row 0, a.txt row 1 and
			// b.txt row 2.
			Assert.Contains("<tr onclick=\"ToggleRow(2)\">", b.Html);
			// Each name span carries f, the file id, and d, a folder id. A folder row has f=-1 and
			// d set to its own id, while a file row has d set to its containing folder.
			Assert.Contains("<span id=\"dgr1\" f=\"" + a + "\" d=\"" + s.Root + "\">a.txt</span>", b.Html);
			Assert.Contains("<span id=\"dgr0\" f=\"-1\" d=\"" + dir + "\">Dir</span>", b.Html);
			Assert.Contains("function ToggleRow(i)", b.Html);
			// Menu commands appear in the script as value='X'; assignments, so their presence
			// shows which commands this role is offered.
			foreach (var c in new[] { "CheckIn", "FolderCreate", "AddShared", "ProjectSelect", "SetLocalFolder", "LogOff", "HomePage" })
				Assert.Contains("value='" + c + "';", b.Html);
			foreach (var c in new[] { "ProjectCopy", "OwnershipTake", "OwnershipGive", "FileStatuses" })
				Assert.DoesNotContain("value='" + c + "';", b.Html);
			// History with two files selected stays on the main screen; with one file it opens
			// History for that file.
			Menu(b, "History", "ucMain$hFileSel", a + "," + b2 + ",");
			Assert.Equal(Main, b.Path);
			Menu(b, "History", "ucMain$hFileSel", a + ",");
			Assert.Equal(SC + "UI/File/History.aspx?FileId=" + a, b.Path + b.Url.Query);
			b.Get(Main);
			// CheckOut with only a folder selected still opens the CheckOut page.
			b.Post(null, "ucMain$ibCheckOut.x", "1", "ucMain$ibCheckOut.y", "1", "ucMain$hFolderSel", dir + ",");
			Assert.Equal(SC + "UI/File/CheckOut.aspx", b.Path);
			b.Get(Main);
			// With no folder clicked yet, FolderCreate targets Root.
			Menu(b, "FolderCreate");
			Assert.Equal(SC + "UI/Folder/Create.aspx?FolderId=" + s.Root, b.Path + b.Url.Query);
			b.Get(Main);
			// LogOff removes the user's row from ctActiveUsers and shows the SourceControl login
			// page.
			Assert.Equal(1, Convert.ToInt32(Db.Scalar("select count(*) from ctActiveUsers where UserId = @p0", s.U)));
			Menu(b, "LogOff");
			Assert.Equal(SC + "Login.aspx", b.Path);
			Assert.Contains("name=\"LoginBtn\"", b.Html);
			Assert.Equal(0, Convert.ToInt32(Db.Scalar("select count(*) from ctActiveUsers where UserId = @p0", s.U)));
		}

		[Fact]
		public void FoldersAreCreatedAndRenamedButNotToANameAlreadyInTheParent()
		{
			var s = new Setup("t4_folders");
			var b = s.Open();
			Menu(b, "FolderCreate");
			// A name typed at the root becomes the relative path \Src\; in the SQL literal, each
			// doubled backslash matches one stored backslash.
			b.Post("btnOk", "tbName", "Src");
			Assert.Equal(Main, b.Path);
			int src = Convert.ToInt32(Db.Scalar("select IdFolder from scFolder where ProjectId = @p0 and RelativePath = '\\\\Src\\\\'", s.P));
			Menu(b, "FolderCreate");
			// A second Src in the same parent is refused.
			b.Post("btnOk", "tbName", "Src");
			Assert.Contains("Can't create folder", b.Html);
			b.Post("btnCancel");
			Select(b, src);
			Menu(b, "FolderCreate");
			b.Post("btnOk", "tbName", "Lib");
			Menu(b, "FolderCreate");
			b.Post("btnOk", "tbName", "Doc");
			// Lib was created before Doc but is listed after it, so the tree does not keep
			// creation order.
			Assert.Equal("Root,Src,Doc,Lib", Tree(b.Html));
			Select(b, s.Root);
			Menu(b, "FolderRename");
			// The root folder cannot be renamed.
			Assert.Contains("Make sure that a non-root folder is selected", b.Html);
			b.Post("btnCancel");
			Select(b, src);
			Menu(b, "FolderRename");
			Assert.Contains("value=\"Src\"", b.Html);
			b.Post("btnOk", "tbName", "Source");
			// Renaming Src rewrites the paths below it: Lib's path becomes \Source\Lib\.
			Assert.Equal("Root,Source,Doc,Lib", Tree(b.Html));
			Assert.Equal(@"\Source\Lib\", Db.Scalar("select RelativePath from scFolder where ProjectId = @p0 and Name = 'Lib'", s.P));
			int lib = Convert.ToInt32(Db.Scalar("select IdFolder from scFolder where ProjectId = @p0 and Name = 'Lib'", s.P));
			Select(b, lib);
			Menu(b, "FolderRename");
			// Doc already exists under Source, so the Rename page stays open and Lib keeps its
			// name.
			b.Post("btnOk", "tbName", "Doc");
			Assert.Equal(SC + "UI/Folder/Rename.aspx", b.Path);
			Assert.Equal("Lib", Db.Scalar("select Name from scFolder where IdFolder = @p0", lib));
			b.Get(Main);
			Menu(b, "FolderCreate");
			// A name containing & is shown HTML-encoded in the tree.
			b.Post("btnOk", "tbName", "Tom & Jerry");
			Assert.Contains("> Tom &amp; Jerry </span>", b.Html);
		}

		[Fact]
		public void DeletingAFolderRemovesItsSubTreeAndFilesFromTheView()
		{
			var s = new Setup("t4_delete");
			int src = s.Folder(@"\Src\"), lib = s.Folder(@"\Src\Lib\");
			// \SrcOld\ starts with the same letters as \Src\ but is not under it, so it must
			// survive the delete.
			s.Folder(@"\SrcOld\");
			File(lib, "deep.cs");
			File(s.Root, "top.cs");
			var b = s.Open();
			Select(b, src);
			Menu(b, "FolderDelete");
			// The confirmation page shows the folder's relative path.
			Assert.Contains(@">\Src\<", b.Html);
			b.Post("btnOk");
			Assert.Equal(Main, b.Path);
			Assert.Equal("Root,SrcOld", Tree(b.Html));
			Assert.Equal("SrcOld|Folder|||||\ntop.cs|File|1234|IN||01/02/2026 03:04:05|Checked out", string.Join("\n", Rows(b.Html)));
			// deep.cs under the deleted Lib is removed from scFile, not just hidden.
			Assert.Equal(0, Convert.ToInt32(Db.Scalar("select count(*) from scFile where Name = 'deep.cs' and FolderId = @p0", lib)));
			// This folder is created after the page was loaded, so Main is fetched again before
			// selecting it. Its & is shown encoded on the confirmation page, and the folder still
			// deletes.
			int rd = s.Folder(@"\R&D\");
			b.Get(Main);
			Select(b, rd);
			Menu(b, "FolderDelete");
			Assert.Contains(@">\R&amp;D\<", b.Html);
			b.Post("btnOk");
			Assert.Equal("Root,SrcOld", Tree(b.Html));
		}

		[Fact]
		public void AddSharedLinksAFolderOrItsSubTreeFromAnotherProject()
		{
			// The library project is created before Setup; the user then joins it with role 1.
			int lib = Db.AddScProject("t4_lib");
			var s = new Setup("t4_share");
			Db.Scalar("insert into atUserRole(UserId, ProjectId, RoleId) values(@p0, @p1, 1)", s.U, lib);
			// Creates \Lib\, \Lib\Core\ and \Other\ in the library project; @r ends up holding the
			// last insert's result, the id of \Other\.
			int other = Convert.ToInt32(Db.Scalar(@"call sp_scFolderInsert(@p0, '\\Lib\\', null, @r); call sp_scFolderInsert(@p0, '\\Lib\\Core\\', null, @r);
				call sp_scFolderInsert(@p0, '\\Other\\', null, @r); select @r", lib));
			var b = s.Open();
			// Makes sure the current project is t4_share before sharing into it.
			Menu(b, "ProjectSelect");
			b.Post("btnOk", "ddlProjects", s.P.ToString());
			Menu(b, "AddShared");
			Assert.Matches("<option value=\"" + lib + "\">t4_lib</option>", b.Html);
			b.Post("btnShowFolders", "ddlProjects", lib.ToString());
			// Takes the checkbox name from the row whose path cell matches, looking no further
			// than that row's end; Regex.Escape keeps the backslashes literal.
			string Box(string path) => Regex.Match(b.Html, "name=\"([^\"]*cbSelect)\" />(?:(?!</tr>).)*<td>" + Regex.Escape(path) + "</td>", RegexOptions.Singleline).Groups[1].Value;
			b.Post("btnOk", Box(@"\Other\"), "on");
			Assert.Equal(Main, b.Path);
			// Sharing one folder makes a folder at the same relative path whose MasterId is the
			// source folder's id.
			Assert.Equal(other, Db.Scalar("select MasterId from scFolder where ProjectId = @p0 and RelativePath = '\\\\Other\\\\'", s.P));
			Menu(b, "AddShared");
			b.Post("btnShowFolders", "ddlProjects", lib.ToString());
			// With cbSubfolders, the selected folder's subtree comes across too: \Lib\ and
			// \Lib\Core\.
			b.Post("btnOk", Box(@"\Lib\"), "on", "cbSubfolders", "on");
			// Ordering by path length and then by path gives \, \Lib\, \Other\, \Lib\Core\; the
			// offset i picks one row at a time.
			Assert.Equal(@"\,\Lib\,\Other\,\Lib\Core\", string.Join(",", Enumerable.Range(0, 4).Select(i =>
				Db.Scalar("select RelativePath from scFolder where ProjectId = @p0 order by length(RelativePath), RelativePath limit @p1, 1", s.P, i))));
			Assert.Contains("Lib|Folder|||||\nOther|Folder|||||", string.Join("\n", Rows(b.Html)));
		}

		[Fact]
		public void ClientEndpointsVerifyCredentialsAndGiveTheWorkingFolder()
		{
			var s = new Setup("t4_client", localFolder: @"C:\work\client");
			var c = new Browser();
			// VerifyUserCredentials needs no session and answers with the user id on a good
			// password and -1 on a bad one.
			Assert.Equal(s.U.ToString(), c.Get(SC + "Client/VerifyUserCredentials.aspx?UserName=t4_client&Password=pw"));
			Assert.Equal("-1", c.Get(SC + "Client/VerifyUserCredentials.aspx?UserName=t4_client&Password=bad"));
			// The working folder goes to the session's own user only.
			Assert.Contains("name=\"LoginBtn\"", c.Get(SC + "Client/GetWorkingFolder.aspx?UserId=" + s.U + "&ProjectId=" + s.P));
			c = s.Open();
			// A logged-in user asking for another developer's folder gets an empty answer.
			Assert.Equal("", c.Get(SC + "Client/GetWorkingFolder.aspx?UserId=" + Db.AddDeveloper("t4_client2", s.P, @"C:\work\other") + "&ProjectId=" + s.P));
			Assert.Equal(@"C:\work\client", c.Get(SC + "Client/GetWorkingFolder.aspx?UserId=" + s.U + "&ProjectId=" + s.P));
			// The project may also be named instead of given by id; an unknown name or a missing
			// UserId gives an empty answer.
			Assert.Equal(@"C:\work\client", c.Get(SC + "Client/GetWorkingFolder.aspx?UserId=" + s.U + "&Project=t4_client"));
			Assert.Equal("", c.Get(SC + "Client/GetWorkingFolder.aspx?UserId=" + s.U + "&Project=t4_nowhere"));
			Assert.Equal("", c.Get(SC + "Client/GetWorkingFolder.aspx?Project=t4_client"));
		}

		[Fact]
		public void TheActiveXProblemPageExplainsAndGoesBack()
		{
			var b = new Setup("t4_activex").Open();
			b.Post(null, "ucMain$ibAdd.x", "1", "ucMain$ibAdd.y", "1");
			Assert.Equal(SC + "UI/File/Add.aspx", b.Path);
			// NoActiveX=1 on the Add page sends the browser to ActiveXProblem, whose Back button
			// returns to the main screen.
			b.Get(SC + "UI/File/Add.aspx?NoActiveX=1");
			Assert.Equal(SC + "UI/ActiveXProblem.aspx", b.Path);
			Assert.Equal("ActiveX Problem", Caption(b.Html));
			Assert.Contains("Internet Explorer", b.Html);
			b.Post("btnBack");
			Assert.Equal(Main, b.Path);
		}
	}
}
