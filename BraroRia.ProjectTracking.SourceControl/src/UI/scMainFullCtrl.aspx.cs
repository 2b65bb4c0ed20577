/*
 * Backs the full source control page. On the first request it builds the folder tree of the
 * current project, and on every request it fills the file grid for the selected folder. Between
 * those steps it turns menu commands and image-button clicks into redirects to the pages that do
 * the work. The client posts selected file and folder ids in two hidden fields, which
 * SelectedFiles expands into one list of file ids that the handlers store in
 * SourceControl.SelectedFiles before redirecting. OnInit wires the handlers, Page_Load ties the
 * menu to its button, the handlers run, and OnPreRender then renders the page and clears the
 * selection.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI 
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Data.SqlClient;
	using System.Drawing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using BraroRia.ProjectTracking.SourceControl.Templates;
	using BraroRia.ProjectTracking.Common.Menu;
	using System.Configuration;
	using BraroRia.ProjectTracking.SourceControl.ds;

	/// <summary>
	/// Keeps the current project, folder and file in SourceControl, with -1 meaning none is set,
	/// and keeps the folder's path in ViewState. The click and menu handlers read these values as
	/// they stood after the previous render, because they run before OnPreRender refreshes them.
	/// </summary>
	public class scMainFullCtrl : scControl
	{
		/// <summary>
		/// Every adapter command and the folder path command share this connection. Fill opens and
		/// closes it by itself when it starts closed, but ShowFolderDetails opens it explicitly, so
		/// each use sits in a try block whose finally calls Close.
		/// </summary>
		protected System.Data.SqlClient.SqlConnection dbc;
		protected System.Data.SqlClient.SqlDataAdapter daFolders;
		protected System.Data.SqlClient.SqlDataAdapter daFiles;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand2;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsFolders dsFolders;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsFolderDetails dsFolderDetails;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsProjectDetails dsProjectDetails;
		protected System.Data.SqlClient.SqlDataAdapter daProjectDetails;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand4;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsAllProjectDetails dsAllProjectDetails;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand5;
		protected System.Data.SqlClient.SqlDataAdapter daAllProjectDetails;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsProject dsProject;
		protected System.Data.SqlClient.SqlDataAdapter daProject;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Data.SqlClient.SqlCommand sqlInsertCommand1;
		protected System.Data.SqlClient.SqlCommand sqlUpdateCommand1;
		protected System.Data.SqlClient.SqlCommand sqlDeleteCommand1;
		protected System.Data.SqlClient.SqlDataAdapter daFolderDetails;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand3;

		/// <summary>
		/// Cache for SelectedFiles. A page object is made for each request, so it starts null every
		/// time and is built at most once per request.
		/// </summary>
		protected ArrayList arrFiles=null;
		protected System.Web.UI.WebControls.ImageButton ibCheckOut;
		protected System.Web.UI.WebControls.ImageButton ibCheckIn;
		protected System.Web.UI.WebControls.ImageButton ibGetLatest;
		protected System.Web.UI.WebControls.ImageButton ibUndoCheckOut;
		protected System.Web.UI.WebControls.ImageButton ibRemove;
		protected System.Web.UI.WebControls.Image Image1;
		protected System.Web.UI.WebControls.Image Image3;
		protected System.Web.UI.WebControls.ImageButton ibAdd;
		protected System.Web.UI.WebControls.DataGrid dgDetails;
		/// <summary>
		/// Filled by the client with comma-terminated ids, for example "12,15,". The parsers cut up
		/// to each comma, so every id, the last one included, has to be followed by a comma.
		/// hFolderSel below uses the same format with folder ids.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hFileSel;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hFolderSel;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsFileList dsFileList;
		protected System.Data.SqlClient.SqlDataAdapter daFileList;
		protected System.Data.SqlClient.SqlCommand sqlCommand1;
		protected FolderTree FolderTree1;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnMenu;
		protected System.Web.UI.WebControls.Image Image4;
		protected System.Web.UI.WebControls.Image Image2;
		protected System.Data.SqlClient.SqlConnection sqlConnection1;
		protected System.Web.UI.WebControls.ImageButton ibFind;
		protected System.Web.UI.WebControls.ImageButton ibTaskControl;
		protected System.Web.UI.WebControls.ImageButton ibAdministration;
		protected System.Web.UI.WebControls.Image Image5;
		protected System.Web.UI.WebControls.ImageButton ibHistory;
		protected System.Web.UI.WebControls.ImageButton ibAddFolder;
		protected System.Web.UI.WebControls.ImageButton ibHome;
		protected BraroRia.ProjectTracking.Common.Menu.Menu Menu;

		/// <summary>
		/// Held in ViewState so it survives postbacks. A missing entry reads as an empty string,
		/// which CheckProjectLocalFolder treats as having no local folder.
		/// </summary>
		public string CurrentFolderName
		{
			// The first read stores an empty string, so the key exists in ViewState from then on.
			get 
			{ 
				if (ViewState["CurrentFolder"]==null)
				{
					ViewState["CurrentFolder"]="";
				}
				return (string)ViewState["CurrentFolder"]; 
			}
			set 
			{ 
				ViewState["CurrentFolder"]=value;
			}
		}
	
		/// <summary>
		/// The menu is tied to the hidden button on every request, so its commands arrive through
		/// btnMenu_ServerClick.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			Menu.CommandButton=btnMenu;
		}

		/// <summary>
		/// Click and menu handlers run before this point, so they read the hidden selection fields
		/// before they are cleared below.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// The tree is read from the database only on the first request. Postbacks reuse the
			// FolderTree1 state.
			if (!IsPostBack)
			{
				try
				{
					// Must run before ShowNodeDetails, because that call looks up
					// FolderTree1.Selected, which FillTree sets.
					FillTree();
				}
				finally
				{
					dbc.Close();
				}
			}

			// The grid is rebuilt on every request, so it always shows the folder that is selected
			// now.
			ShowNodeDetails(FolderTree1.Root.Find(FolderTree1.Selected));

			// Clears the selections so the next postback carries only what the user picks on the
			// rendered page.
			hFileSel.Value=hFolderSel.Value="";

			base.OnPreRender(e);
		}

		public ArrayList SelectedFiles()
		{
			// An empty Action falls to the default branch, so selected folders expand to the full
			// recursive list.
			return SelectedFiles("");
		}

		/// <summary>
		/// Builds the list once per request. Later calls return the cached list whatever Action
		/// they pass, so the first caller's Action decides which lists are used for folders.
		/// </summary>
		public ArrayList SelectedFiles(string Action)
		{
			if (arrFiles==null)
			{
				arrFiles=new ArrayList();

				// Selected files
				while (hFileSel.Value.Length>0)
				{
					// Example: "12,15," adds 12 and leaves "15,", then adds 15 and leaves "",
					// which ends the loop. Each id is cut out of the hidden field as it is read,
					// so the field is empty once the list is built.
					arrFiles.Add(int.Parse(hFileSel.Value.Substring(0, hFileSel.Value.IndexOf(","))));
					hFileSel.Value=hFileSel.Value.Substring(hFileSel.Value.IndexOf(",")+1);
				}
				
				// Selected folders
				while (hFolderSel.Value.Length>0)
				{
					switch(Action)
					{
						case "CheckIn":
							daFileList.SelectCommand.CommandText="sp_scGetRecursiveCheckInList";
							break;
						case "CheckOut":
							daFileList.SelectCommand.CommandText="sp_scGetRecursiveCheckOutList";
							break;
						case "GetLatest":
							daFileList.SelectCommand.CommandText="sp_scGetRecursiveGetLatestVersionList";
							break;
						case "UndoCheckOut":
							daFileList.SelectCommand.CommandText="sp_scGetRecursiveUndoCheckOutList";
							break;
						case "Remove":
							daFileList.SelectCommand.CommandText="sp_scGetRecursiveRemoveList";
							break;
						// Actions with no list of their own, such as "SubscriptionAdd" or an empty
						// string, get the full recursive list.
						default:
							daFileList.SelectCommand.CommandText="sp_scGetRecursiveList";
							break;
					}
					// Cleared before each fill so rows from the previous folder are not counted
					// again.
					dsFileList.Clear();
					daFileList.SelectCommand.Parameters["@UserId"].Value=SourceControl.CurrentUser.UserId;
					// The first folder id is taken in the same way as in the file loop, and the
					// procedure runs once for each selected folder.
					daFileList.SelectCommand.Parameters["@FolderId"].Value=int.Parse(hFolderSel.Value.Substring(0, hFolderSel.Value.IndexOf(",")));
					daFileList.Fill(dsFileList);

					// The adapter maps its result to the sp_scGetFileList table whichever
					// procedure was run, so this one loop reads every kind of list.
					foreach(dsFileList.sp_scGetFileListRow r in dsFileList.sp_scGetFileList)
					{
						// Ids are appended without a duplicate check, so a file selected on its
						// own and again through its folder appears twice.
						arrFiles.Add(r.IdFile);
					}
					
					hFolderSel.Value=hFolderSel.Value.Substring(hFolderSel.Value.IndexOf(",")+1);
				}
			}

			// Later calls, and the callers that store the result in SourceControl.SelectedFiles,
			// all get this same list object.
			return arrFiles;
		}

		/// <summary>
		/// Makes FolderTree1 from the current project and its folders. Then it selects
		/// and expands the remembered folder, or the project root if that folder is not there.
		/// </summary>
		private void FillTree()
		{
			try
			{
				// Project tree definition
				SqlCommand cm=daProject.SelectCommand;
				// The select command is sp_scProjectGetUser, so the rows are the projects of the
				// current user.
				cm.Parameters["@IdUser"].Value=SourceControl.CurrentUser.UserId;
				daProject.Fill(dsProject);
			}
			finally
			{
				dbc.Close();
			}

			FolderTree1.Clear();

			// Both use -1 for not found. idRootFolder takes the row whose path is the root, and
			// idCurrentFolder takes the row that matches SourceControl.CurrentFolder.
			int idRootFolder=-1;
			int idCurrentFolder=-1;
			// The Root node is the current project; the rows of the user's other projects are skipped.
			foreach(DataRow tr in dsProject.sp_scProjectGetAll.Rows)
			{
				int idProject=(int)tr["IdProject"];
				if (idProject != SourceControl.CurrentProject)
					continue;

				FolderTree1.Root.Name=(string)tr["Name"];
				// Root.Value keeps the project id as text. ShowNodeDetails parses it back and
				// treats an empty value as no project loaded. IdFolder stays -1 until the root
				// folder row is read.
				FolderTree1.Root.Value=idProject.ToString();
				FolderTree1.Root.IdFolder=-1;

				try
				{
					SqlCommand cm=daFolders.SelectCommand;
					cm.Parameters["@ProjectId"].Value=idProject;
					// Cleared so that only the rows of this project's fill are walked.
					dsFolders.Clear();
					daFolders.Fill(dsFolders);
				}
				finally
				{
					dbc.Close();
				}
				
				foreach(DataRow dr in dsFolders.sp_scGetFoldersForProject.Rows)
				{
					FTFolder fld=FolderTree1.Root;
					fld.Value=idProject.ToString();
					// A relative path of "\\" is the project root folder.
					if ((string)dr["RelativePath"]=="\\")
					{
						fld.IdFolder=(int)dr["IdFolder"];
						idRootFolder=fld.IdFolder;
					}
					else
					{
						// Example: "\\Src\\Lib\\" trims to "Src\\Lib" and then becomes
						// "Src\\Lib\\". The loop walks Src and then Lib, and parentFld ends on
						// Lib.
						string relPath=((string)dr["RelativePath"]).Trim(" \\".ToCharArray());
						relPath+="\\";
						// parentFld starts at the root. A child's Value is its parent's Value plus
						// a backslash and the name, except that the root's Value counts as empty.
						// So Src gets "\\Src", and Lib under it gets "\\Src\\Lib".
						FTFolder parentFld=fld;
						int i;
						while((i=relPath.IndexOf('\\'))!=-1)
						{
							string name=relPath.Substring(0, i);
							relPath=relPath.Substring(i+1);
							
							// A missing child is created and an existing one is reused, so rows in
							// any order still give one node per path segment. A child row read
							// before its parent's row first creates the parent as an intermediate
							// node.
							if (parentFld[name]==null)
							{
								// Intermediate folders are created with IdFolder -1. They get
								// their real id when their own row is reached. If no row ever
								// comes, they keep -1.
								parentFld = parentFld.AddSubFolder(new FTFolder(-1, name, (parentFld==fld ? "" : parentFld.Value)+"\\"+name, false));
							}
							else
							{
								parentFld = parentFld[name];
							}
						}
						// The node of the last segment takes this row's id, which also replaces
						// the -1 of a node first made as an intermediate.
						parentFld.IdFolder=(int)dr["IdFolder"];
						// Only non-root folders are matched here. A remembered root folder is
						// reached through the fallback below.
						if (parentFld.IdFolder == SourceControl.CurrentFolder)
						{
							idCurrentFolder = parentFld.IdFolder;
						}
					}
				}
			}

			// The remembered folder was not found, so the project root is used. If no root row
			// came back, the value stays -1.
			if (idCurrentFolder == -1)
			{
				idCurrentFolder = idRootFolder;
			}

			// Expands every ancestor so the selected node is visible.
			for(FTFolder fld = FolderTree1.Root.Find(idCurrentFolder); fld != null; fld = fld.ParentFolder)
			{
				fld.Expanded = true;
			}
			// The choice is stored in both places, so the next step of OnPreRender shows this
			// folder and later requests start from it.
			SourceControl.CurrentFolder = FolderTree1.Selected = idCurrentFolder;
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit so every handler, Page_Load included, is
		/// attached before the page raises its events.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.daFolders = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand2 = new System.Data.SqlClient.SqlCommand();
			this.dsFolders = new BraroRia.ProjectTracking.SourceControl.ds.dsFolders();
			this.dsFolderDetails = new BraroRia.ProjectTracking.SourceControl.ds.dsFolderDetails();
			this.dsProjectDetails = new BraroRia.ProjectTracking.SourceControl.ds.dsProjectDetails();
			this.daProjectDetails = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand4 = new System.Data.SqlClient.SqlCommand();
			this.dsAllProjectDetails = new BraroRia.ProjectTracking.SourceControl.ds.dsAllProjectDetails();
			this.daAllProjectDetails = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand5 = new System.Data.SqlClient.SqlCommand();
			this.dsProject = new BraroRia.ProjectTracking.SourceControl.ds.dsProject();
			this.daProject = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlDeleteCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlInsertCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlUpdateCommand1 = new System.Data.SqlClient.SqlCommand();
			this.daFolderDetails = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand3 = new System.Data.SqlClient.SqlCommand();
			this.dsFileList = new BraroRia.ProjectTracking.SourceControl.ds.dsFileList();
			this.daFileList = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
			((System.ComponentModel.ISupportInitialize)(this.dsFolders)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsFolderDetails)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsProjectDetails)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsAllProjectDetails)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsProject)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsFileList)).BeginInit();
			// 
			// dbc
			// 
			this.dbc.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			// 
			// daFolders
			// 
			this.daFolders.SelectCommand = this.sqlSelectCommand2;
			this.daFolders.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																								new System.Data.Common.DataTableMapping("Table", "sp_scGetFoldersForProject", new System.Data.Common.DataColumnMapping[] {
																																																				new System.Data.Common.DataColumnMapping("IdFolder", "IdFolder"),
																																																				new System.Data.Common.DataColumnMapping("ProjectId", "ProjectId"),
																																																				new System.Data.Common.DataColumnMapping("Name", "Name"),
																																																				new System.Data.Common.DataColumnMapping("RelativePath", "RelativePath"),
																																																				new System.Data.Common.DataColumnMapping("UserId", "UserId"),
																																																				new System.Data.Common.DataColumnMapping("RightId", "RightId")})});
			// 
			// sqlSelectCommand2
			// 
			this.sqlSelectCommand2.CommandText = "[sp_scGetFoldersForProject]";
			this.sqlSelectCommand2.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand2.Connection = this.dbc;
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4));
			// 
			// dsFolders
			// 
			this.dsFolders.DataSetName = "dsFolders";
			this.dsFolders.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// dsFolderDetails
			// 
			this.dsFolderDetails.DataSetName = "dsFolderDetails";
			this.dsFolderDetails.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// dsProjectDetails
			// 
			this.dsProjectDetails.DataSetName = "dsProjectDetails";
			this.dsProjectDetails.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// daProjectDetails
			// 
			this.daProjectDetails.SelectCommand = this.sqlSelectCommand4;
			this.daProjectDetails.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																									   new System.Data.Common.DataTableMapping("Table", "sp_scGetProjectDetails", new System.Data.Common.DataColumnMapping[] {
																																																				 new System.Data.Common.DataColumnMapping("Folder", "Folder"),
																																																				 new System.Data.Common.DataColumnMapping("Files", "Files")})});
			// 
			// sqlSelectCommand4
			// 
			this.sqlSelectCommand4.CommandText = "[sp_scGetProjectDetails]";
			this.sqlSelectCommand4.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand4.Connection = this.dbc;
			this.sqlSelectCommand4.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand4.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4));
			// 
			// dsAllProjectDetails
			// 
			this.dsAllProjectDetails.DataSetName = "dsAllProjectDetails";
			this.dsAllProjectDetails.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// daAllProjectDetails
			// 
			this.daAllProjectDetails.SelectCommand = this.sqlSelectCommand5;
			this.daAllProjectDetails.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																										  new System.Data.Common.DataTableMapping("Table", "sp_scGetAllProjectDetails", new System.Data.Common.DataColumnMapping[] {
																																																					   new System.Data.Common.DataColumnMapping("Project", "Project"),
																																																					   new System.Data.Common.DataColumnMapping("Folders", "Folders"),
																																																					   new System.Data.Common.DataColumnMapping("Files", "Files")})});
			// 
			// sqlSelectCommand5
			// 
			this.sqlSelectCommand5.CommandText = "[sp_scGetAllProjectDetails]";
			this.sqlSelectCommand5.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand5.Connection = this.dbc;
			this.sqlSelectCommand5.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand5.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			// 
			// dsProject
			// 
			this.dsProject.DataSetName = "dsProject";
			this.dsProject.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// daProject
			// 
			this.daProject.DeleteCommand = this.sqlDeleteCommand1;
			this.daProject.InsertCommand = this.sqlInsertCommand1;
			this.daProject.SelectCommand = this.sqlSelectCommand1;
			this.daProject.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																								new System.Data.Common.DataTableMapping("Table", "sp_scProjectGetAll", new System.Data.Common.DataColumnMapping[] {
																																																						new System.Data.Common.DataColumnMapping("IdProject", "IdProject"),
																																																						new System.Data.Common.DataColumnMapping("Name", "Name"),
																																																						new System.Data.Common.DataColumnMapping("Description", "Description"),
																																																						new System.Data.Common.DataColumnMapping("CreatedBy", "CreatedBy"),
																																																						new System.Data.Common.DataColumnMapping("CreatedOn", "CreatedOn"),
																																																						new System.Data.Common.DataColumnMapping("Active", "Active"),
																																																						new System.Data.Common.DataColumnMapping("RightId", "RightId"),
																																																						new System.Data.Common.DataColumnMapping("RootPath", "RootPath"),
																																																						new System.Data.Common.DataColumnMapping("UserId", "UserId")})});
			this.daProject.UpdateCommand = this.sqlUpdateCommand1;
			// 
			// sqlDeleteCommand1
			// 
			this.sqlDeleteCommand1.CommandText = "[sp_scProjectDelete]";
			this.sqlDeleteCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlDeleteCommand1.Connection = this.dbc;
			this.sqlDeleteCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlDeleteCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdProject", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "IdProject", System.Data.DataRowVersion.Original, null));
			this.sqlDeleteCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DeleteCommonProject", System.Data.SqlDbType.VarChar, 1, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Original, null));
			// 
			// sqlInsertCommand1
			// 
			this.sqlInsertCommand1.CommandText = "[sp_scProjectInsert]";
			this.sqlInsertCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlInsertCommand1.Connection = this.dbc;
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Name", System.Data.SqlDbType.VarChar, 50, "Name"));
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Description", System.Data.SqlDbType.VarChar, 1073741823, "Description"));
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreatedBy", System.Data.SqlDbType.Int, 4, "CreatedBy"));
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Active", System.Data.SqlDbType.VarChar, 1, "Active"));
			// 
			// sqlSelectCommand1
			// 
			this.sqlSelectCommand1.CommandText = "[sp_scProjectGetUser]";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.dbc;
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdUser", System.Data.SqlDbType.Int, 4));
			// 
			// sqlUpdateCommand1
			// 
			this.sqlUpdateCommand1.CommandText = "[sp_scProjectUpdate]";
			this.sqlUpdateCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlUpdateCommand1.Connection = this.dbc;
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdProject", System.Data.SqlDbType.Int, 4, "IdProject"));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Name", System.Data.SqlDbType.VarChar, 50, "Name"));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Description", System.Data.SqlDbType.VarChar, 1073741823, "Description"));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Active", System.Data.SqlDbType.VarChar, 1, "Active"));
			// 
			// daFolderDetails
			// 
			this.daFolderDetails.SelectCommand = this.sqlSelectCommand3;
			this.daFolderDetails.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																									  new System.Data.Common.DataTableMapping("Table", "sp_scGetFolderDetails", new System.Data.Common.DataColumnMapping[] {
																																																				   new System.Data.Common.DataColumnMapping("Type", "Type"),
																																																				   new System.Data.Common.DataColumnMapping("IdFile", "IdFile"),
																																																				   new System.Data.Common.DataColumnMapping("IdFolder", "IdFolder"),
																																																				   new System.Data.Common.DataColumnMapping("File Name", "File Name"),
																																																				   new System.Data.Common.DataColumnMapping("File Size", "File Size"),
																																																				   new System.Data.Common.DataColumnMapping("Status Code", "Status Code"),
																																																				   new System.Data.Common.DataColumnMapping("Owner", "Owner"),
																																																				   new System.Data.Common.DataColumnMapping("Modified", "Modified"),
																																																				   new System.Data.Common.DataColumnMapping("Last Action Description", "Last Action Description")})});
			// 
			// sqlSelectCommand3
			// 
			this.sqlSelectCommand3.CommandText = "[sp_scGetFolderDetails]";
			this.sqlSelectCommand3.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand3.Connection = this.dbc;
			this.sqlSelectCommand3.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand3.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand3.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FolderId", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand3.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ShowDeleted", System.Data.SqlDbType.VarChar, 1));
			// 
			// dsFileList
			// 
			this.dsFileList.DataSetName = "dsFileList";
			this.dsFileList.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// daFileList
			// 
			this.daFileList.SelectCommand = this.sqlCommand1;
			this.daFileList.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																								 new System.Data.Common.DataTableMapping("Table", "sp_scGetFileList", new System.Data.Common.DataColumnMapping[] {
																																																		new System.Data.Common.DataColumnMapping("IdFile", "IdFile"),
																																																		new System.Data.Common.DataColumnMapping("Relative Path", "Relative Path"),
																																																		new System.Data.Common.DataColumnMapping("Full Path", "Full Path"),
																																																		new System.Data.Common.DataColumnMapping("MD5", "MD5")})});
			// 
			// sqlCommand1
			// 
			this.sqlCommand1.CommandText = "[sp_scGetRecursiveList]";
			this.sqlCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlCommand1.Connection = this.dbc;
			this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FolderId", System.Data.SqlDbType.Int, 4));
			// 
			// sqlConnection1
			// 
			this.sqlConnection1.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			this.dgDetails.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgDetails_ItemDataBound);
			this.ibAdd.Click += new System.Web.UI.ImageClickEventHandler(this.ibAdd_Click);
			this.ibAddFolder.Click += new System.Web.UI.ImageClickEventHandler(this.ibAddFolder_Click);
			this.ibRemove.Click += new System.Web.UI.ImageClickEventHandler(this.ibRemove_Click);
			this.ibFind.Click += new System.Web.UI.ImageClickEventHandler(this.ibFind_Click);
			this.ibHistory.Click += new System.Web.UI.ImageClickEventHandler(this.ibHistory_Click_1);
			this.ibCheckOut.Click += new System.Web.UI.ImageClickEventHandler(this.ibCheckOut_Click);
			this.ibCheckIn.Click += new System.Web.UI.ImageClickEventHandler(this.ibCheckIn_Click);
			this.ibUndoCheckOut.Click += new System.Web.UI.ImageClickEventHandler(this.ibUndoCheckOut_Click);
			this.ibGetLatest.Click += new System.Web.UI.ImageClickEventHandler(this.ibGetLatest_Click);
			this.ibTaskControl.Click += new System.Web.UI.ImageClickEventHandler(this.ibTaskControl_Click);
			this.ibAdministration.Click += new System.Web.UI.ImageClickEventHandler(this.ibAdministration_Click);
			this.ibHome.Click += new System.Web.UI.ImageClickEventHandler(this.ibHome_Click);
			this.btnMenu.ServerClick += new System.EventHandler(this.btnMenu_ServerClick);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsFolders)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsFolderDetails)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsProjectDetails)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsAllProjectDetails)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsProject)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsFileList)).EndInit();

		}
		#endregion

		/// <summary>
		/// Takes the node that FolderTree1 reports as selected and records it as the current
		/// project and folder before it shows the node's files.
		/// </summary>
		private void ShowNodeDetails(FTFolder folder)
		{
			// Without a current project the user is sent to pick one first.
			if (SourceControl.CurrentProject == -1)
			{
				Response.Redirect("~/SourceControl/UI/Project/Select.aspx");
			}

			// An empty root value means no project was loaded into the tree, so there is nothing
			// to show.
			if (FolderTree1.Root.Value=="")
				return;

			// The project id is read back from the tree, so it matches the project the tree was
			// built for.
			SourceControl.CurrentProject=int.Parse(FolderTree1.Root.Value);
			SourceControl.CurrentFolder=folder.IdFolder;

			// -1 is the tree root placeholder or a path node without a folder row. It has no
			// files, so the current file is reset.
			if (SourceControl.CurrentFolder==-1)
			{
				SourceControl.CurrentFile=-1;
			}
			else
			{
				ShowFolderDetails(SourceControl.CurrentFolder);
			}

		}

		/// <summary>
		/// Fills the grid's data set for one folder and looks up the folder's path, which
		/// CheckProjectLocalFolder later reads through CurrentFolderName.
		/// </summary>
		private void ShowFolderDetails(int IdFolder)
		{
			try
			{
				SqlCommand cm=daFolderDetails.SelectCommand;
				cm.Parameters["@UserId"].Value=SourceControl.CurrentUser.UserId;
				cm.Parameters["@FolderId"].Value=IdFolder;
				// ShowDeletedFiles goes to the VarChar parameter as 1 or 0.
				cm.Parameters["@ShowDeleted"].Value=(SourceControl.ShowDeletedFiles)?1:0;
				daFolderDetails.Fill(dsFolderDetails);
				dgDetails.Visible=true;

				// Fill opened and closed the connection by itself, but ExecuteReader needs it to
				// be open first.
				dbc.Open();
				SqlCommand cm2=new SqlCommand("sp_scGetFolderPath", dbc);
				cm2.CommandType=CommandType.StoredProcedure;
				cm2.Parameters.Add(new SqlParameter("@UserId", SqlDbType.Int)).Value=SourceControl.CurrentUser.UserId;
				cm2.Parameters.Add(new SqlParameter("@FolderId", SqlDbType.Int)).Value=IdFolder;
				
				SqlDataReader rd=cm2.ExecuteReader();
				// The first column of the first row is the folder path.
				if (rd.HasRows)
				{
					if (rd.Read())
					{
						// A NULL path becomes an empty string here, which also counts as no local
						// folder.
						CurrentFolderName = rd[0].ToString();
					}
				}
				else
				{
					// A path of "!" is one character long, so CheckProjectLocalFolder treats it as
					// missing, in the same way as an empty name.
					CurrentFolderName = "!";
				}
				// Closed before binding, and the finally block then closes the connection.
				rd.Close();

				// dgDetails gets its rows through this call, which raises dgDetails_ItemDataBound
				// for each row.
				dgDetails.DataBind();
			}
			finally
			{
				dbc.Close();
			}
		}

		private void OnDataBindingTree(object sender, EventArgs e)
		{
			SqlCommand cm=daProject.SelectCommand;
			cm.Parameters["@IdUser"].Value=SourceControl.CurrentUser.UserId;
		}

		private void btnMenu_ServerClick(object sender, System.EventArgs e)
		{
			// Each command name maps to one handler by exact, case-sensitive match. A handler that
			// redirects ends the request. When it returns without redirecting, for example on an
			// empty selection, the page renders again.
			switch (Menu.Command)
			{
				case "Password":
					OnUserChangePassword();
					break;
				case "LogOff":
					OnUserLogOff();
					break;
				// The file commands share their names with the Action values of SelectedFiles, so
				// each one picks its own recursive list for selected folders.
				case "CheckIn":
					OnFileCheckIn();
					break;
				case "CheckOut":
					OnFileCheckOut();
					break;
				case "UndoCheckOut":
					OnFileUndoCheckOut();
					break;
				case "GetLatest":
					OnFileGetLatestVersion();
					break;
				case "Add":
					OnFileAdd();
					break;
				case "History":
					OnFileHistory();
					break;
				case "Remove":
					OnFileRemove();
					break;
				case "Deploy":
					OnFileDeploy();
					break;
				case "CheckInDeploy":
					OnFileCheckInDeploy();
					break;
				case "Find":
					OnFileFind();
					break;
				case "SubscriptionManage":
					OnSubscriptionManage();
					break;
				case "SubscriptionAddFiles":
					OnSubscriptionAddFiles();
					break;
				case "SubscriptionScheduler":
					OnSubscriptionScheduler();
					break;
				// RAdd sends the current folder to the recursive add page instead of a selection.
				case "RAdd":
					OnFileRecursiveAdd();
					break;
				case "AddShared":
					OnFolderAddShared();
					break;
				case "FolderCreate":
					OnFolderCreate();
					break;
				case "FolderRename":
					OnFolderRename();
					break;
				case "FolderDelete":
					OnFolderDelete();
					break;
				case "BuildCreate":
					OnBuildCreate();
					break;
				case "BuildDeploy":
					OnBuildDeploy();
					break;
				case "BuildManage":
					OnBuildManage();
					break;
				case "ProjectSelect":
					OnProjectSelect();
					break;
				case "SetLocalFolder":
					OnProjectSetLocalFolder();
					break;
				case "ProjectCopy":
					OnProjectCopy();
					break;
				case "OwnershipTake":
					OnProjectOwnershipTake();
					break;
				case "OwnershipGive":
					OnProjectOwnershipGive();
					break;
				case "Preferences":
					OnConfigurePreferences();
					break;
				case "FileTypes":
					OnConfigureFileTypes();
					break;
				case "FileStatuses":
					OnConfigureFileStatuses();
					break;
				case "TaskControl":
					OnTaskControl();
					break;
				case "Administration":
					OnAdministration();
					break;
				case "HomePage":
					OnHomePage();
					break;
				// An unknown command leaves the page unchanged. The page then renders again with
				// its selections cleared.
				default :
					//unknown command just leave the page alone.
					break;
			}
		}
		
		protected void OnTaskControl()
		{
			Response.Redirect("~/TaskControl/");
		}
		
		protected void OnAdministration()
		{
			Response.Redirect("~/Authentication/");
		}

		/// <summary>
		/// Relative targets such as this one resolve against this page's folder, while the "~/"
		/// targets resolve from the application root.
		/// </summary>
		protected void OnUserChangePassword()
		{
			Response.Redirect("User/ChangePassword.aspx");
		}

		protected void OnUserLogOff()
		{
			Response.Redirect("../Login.aspx");
		}

		protected void OnFileCheckIn()
		{
			// Each handler checks the local folder first. The redirect there ends the request
			// before any selection is read.
			CheckProjectLocalFolder();

			SourceControl.SelectedFiles=SelectedFiles("CheckIn");
			// With nothing selected no redirect happens, and the page renders again with the
			// selection cleared.
			if (SourceControl.SelectedFiles.Count>0)
			{
				Response.Redirect("File/CheckIn.aspx");
			}
		}

		protected void OnFileCheckOut()
		{
			CheckProjectLocalFolder();

			SourceControl.SelectedFiles=SelectedFiles("CheckOut");
			if (SourceControl.SelectedFiles.Count>0)
			{
				Response.Redirect("File/CheckOut.aspx");
			}
		}

		protected void OnFileGetLatestVersion()
		{
			CheckProjectLocalFolder();

			SourceControl.SelectedFiles=SelectedFiles("GetLatest");
			if (SourceControl.SelectedFiles.Count>0)
			{
				Response.Redirect("File/GetLatestVersion.aspx");
			}
		}

		protected void OnFileUndoCheckOut()
		{
			CheckProjectLocalFolder();

			SourceControl.SelectedFiles=SelectedFiles("UndoCheckOut");
			if (SourceControl.SelectedFiles.Count>0)
			{
				Response.Redirect("File/UndoCheckOut.aspx");
			}
		}

		protected void OnFileAdd()
		{
			// Add needs no selection. It goes straight to the add page once a local folder is
			// known.
			CheckProjectLocalFolder();

			Response.Redirect("File/Add.aspx");
		}

		protected void OnFileHistory()
		{
			CheckProjectLocalFolder();

			// History shows a single file, so anything other than exactly one selected file does
			// nothing.
			SourceControl.SelectedFiles=SelectedFiles();
			if (SourceControl.SelectedFiles.Count==1)
			{
				// The single id is also passed in the query string, besides being held in
				// SelectedFiles.
				Response.Redirect("File/History.aspx?FileId="+SourceControl.SelectedFiles[0].ToString());
			}
		}

		protected void OnFileRemove()
		{
			CheckProjectLocalFolder();

			SourceControl.SelectedFiles=SelectedFiles("Remove");
			if (SourceControl.SelectedFiles.Count>0)
			{
				Response.Redirect("File/Remove.aspx");
			}
		}

		/// <summary>
		/// Deploy and CheckInDeploy do not check for a local folder, unlike the other file
		/// commands.
		/// </summary>
		protected void OnFileDeploy()
		{
			// Folders expand with the get-latest list, the same list that OnFileGetLatestVersion
			// uses.
			SourceControl.SelectedFiles=SelectedFiles("GetLatest");
			if (SourceControl.SelectedFiles.Count>0)
			{
				Response.Redirect("File/Deploy.aspx");
			}
		}

		protected void OnFileCheckInDeploy()
		{
			// Folders expand with the check-in list, as in OnFileCheckIn.
			SourceControl.SelectedFiles=SelectedFiles("CheckIn");
			if (SourceControl.SelectedFiles.Count>0)
			{
				Response.Redirect("File/CheckInAndDeploy.aspx");
			}
		}

		/// <summary>
		/// The recursive handlers pass the folder through the query string instead of a file list.
		/// They do nothing while the current folder is -1.
		/// </summary>
		protected void OnFileRecursiveCheckIn()
		{
			CheckProjectLocalFolder();

			if (SourceControl.CurrentFolder!=-1)
			{
				Response.Redirect("File/CheckIn.aspx?FolderId="+SourceControl.CurrentFolder.ToString());
			}
		}

		protected void OnFileRecursiveCheckOut()
		{
			CheckProjectLocalFolder();

			if (SourceControl.CurrentFolder!=-1)
			{
				Response.Redirect("File/CheckOut.aspx?FolderId="+SourceControl.CurrentFolder.ToString());
			}
		}

		protected void OnFileRecursiveGetLatestVersion()
		{
			CheckProjectLocalFolder();

			if (SourceControl.CurrentFolder!=-1)
			{
				Response.Redirect("File/GetLatestVersion.aspx?FolderId="+SourceControl.CurrentFolder.ToString());
			}
		}

		protected void OnFileRecursiveUndoCheckOut()
		{
			CheckProjectLocalFolder();

			if (SourceControl.CurrentFolder!=-1)
			{
				Response.Redirect("File/UndoCheckOut.aspx?FolderId="+SourceControl.CurrentFolder.ToString());
			}
		}

		protected void OnFileRecursiveAdd()
		{
			// The local folder check runs before the -1 test, so a missing local folder redirects
			// even when no folder is selected.
			CheckProjectLocalFolder();

			if (SourceControl.CurrentFolder!=-1)
			{
				Response.Redirect("File/AddRecursive.aspx?FolderId="+SourceControl.CurrentFolder.ToString());
			}
		}

		protected void OnFileRecursiveRemove()
		{
			CheckProjectLocalFolder();

			if (SourceControl.CurrentFolder!=-1)
			{
				Response.Redirect("File/Remove.aspx?FolderId="+SourceControl.CurrentFolder.ToString());
			}
		}

		protected void OnFileFind()
		{
			// The relative path is URL-encoded because it can contain backslashes and spaces.
			Response.Redirect("File/Find.aspx?FileFilter="+HttpUtility.UrlEncode(FolderTree1.SelectedRelativePath));
		}

		protected void OnSubscriptionManage()
		{
			Response.Redirect("Subscription/Manage.aspx");
		}

		protected void OnSubscriptionAddFiles()
		{
			// "SubscriptionAdd" has no branch in SelectedFiles, so selected folders expand to the
			// full recursive list.
			SourceControl.SelectedFiles=SelectedFiles("SubscriptionAdd");
			if (SourceControl.SelectedFiles.Count>0)
			{
				Response.Redirect("Subscription/SubscribeFiles.aspx");
			}
		}
		
		protected void OnSubscriptionScheduler()
		{
			Response.Redirect("Subscription/Scheduler/ControlPanel.aspx");
		}

		protected void OnFolderAddShared()
		{
			// Unlike the other folder commands, this one passes no folder id in the query string.
			if (SourceControl.CurrentFolder!=-1)
			{
				Response.Redirect("Folder/AddShared.aspx");
			}
		}

		protected void OnFolderCreate()
		{
			if (SourceControl.CurrentFolder!=-1)
			{
				Response.Redirect("Folder/Create.aspx?FolderId="+SourceControl.CurrentFolder.ToString());
			}
		}

		protected void OnFolderRename()
		{
			if (SourceControl.CurrentFolder!=-1)
			{
				Response.Redirect("Folder/Rename.aspx?FolderId="+SourceControl.CurrentFolder.ToString());
			}
		}

		protected void OnFolderDelete()
		{
			if (SourceControl.CurrentFolder!=-1)
			{
				Response.Redirect("Folder/Delete.aspx?FolderId="+SourceControl.CurrentFolder.ToString());
			}
		}

		protected void OnBuildCreate()
		{
			// The build pages take the project rather than a folder, so they need only a current
			// project.
			if (SourceControl.CurrentProject!=-1)
			{
				Response.Redirect("Build/Edit.aspx?ProjectId="+SourceControl.CurrentProject.ToString());
			}
		}

		protected void OnBuildDeploy()
		{
			if (SourceControl.CurrentProject!=-1)
			{
				Response.Redirect("Build/Deploy.aspx?ProjectId="+SourceControl.CurrentProject.ToString());
			}
		}

		protected void OnBuildManage()
		{
			if (SourceControl.CurrentProject!=-1)
			{
				Response.Redirect("Build/Manage.aspx?ProjectId="+SourceControl.CurrentProject.ToString());
			}
		}

		protected void OnProjectSelect()
		{
			// Guards on the user id only, since no project is needed to pick one.
			if (SourceControl.CurrentUser.UserId!=-1)
			{
				Response.Redirect("Project/Select.aspx");
			}
		}
	
		protected void OnProjectSetLocalFolder()
		{
			if (SourceControl.CurrentProject!=-1)
			{
				Response.Redirect("Project/SetLocalFolder.aspx?IdProject="+SourceControl.CurrentProject.ToString());
			}
		}

		protected void OnProjectCopy()
		{
			// Goes to the copy page without checking for a current project.
			Response.Redirect("Project/CodeBranch.aspx");
		}
	
		protected void OnProjectOwnershipTake()
		{
			if (SourceControl.CurrentProject!=-1)
			{
				Response.Redirect("Project/Ownership/Take.aspx?IdProject="+SourceControl.CurrentProject.ToString());
			}
		}

		protected void OnProjectOwnershipGive()
		{
			if (SourceControl.CurrentProject!=-1)
			{
				Response.Redirect("Project/Ownership/Give.aspx?IdProject="+SourceControl.CurrentProject.ToString());
			}
		}

		protected void OnConfigurePreferences()
		{
			Response.Redirect("Configure/Preferences.aspx");
		}

		protected void OnConfigureFileTypes()
		{
			Response.Redirect("Configure/File/Types.aspx");
		}

		protected void OnConfigureFileStatuses()
		{
			Response.Redirect("Configure/File/Statuses.aspx");
		}
		
		/// <summary>
		/// Builds a comma list and drops the trailing comma. For example, files 3 and 7 give "3,7,"
		/// and the query string then carries "3,7".
		/// </summary>
		private void OnSubscriptionFileAdd()
		{
			// This local list hides the field of the same name but is the same object, because
			// SelectedFiles fills the field and returns it.
			ArrayList arrFiles=SelectedFiles();
			if (arrFiles.Count>0)
			{
				string sFiles="";
				foreach(int f in arrFiles)
				{
					sFiles+=f.ToString()+",";
				}
				Response.Redirect("Subscription/SubscribeFiles.aspx?FileList="+sFiles.Substring(0, sFiles.Length-1));
			}
		}

		private void OnHomePage()
		{
			Response.Redirect("~/");
		}

		private void OnSubscriptionFileRecursiveAdd()
		{
			// Passes the folder id instead of a file list, so the subscription page receives
			// either FolderId or FileList.
			if (SourceControl.CurrentFolder!=-1)
			{
				Response.Redirect("Subscription/SubscribeFiles.aspx?FolderId="+SourceControl.CurrentFolder.ToString());
			}
		}
		
		/// <summary>
		/// Anything shorter than two characters, which covers "" and "!", counts as having no local
		/// project folder.
		/// </summary>
		private void CheckProjectLocalFolder()
		{
			// CurrentFolderName comes from the last render's ShowFolderDetails, because the
			// handlers run before OnPreRender looks the folder up again.
			if (CurrentFolderName.Length < 2)
			{
				Response.Redirect("NoProjectFolder.aspx");
			}
		}

		/// <summary>
		/// The image buttons call the same handlers as the menu, so both paths apply the same
		/// checks and redirects.
		/// </summary>
		private void ibCheckOut_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			OnFileCheckOut();
		}

		private void ibCheckIn_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			OnFileCheckIn();
		}

		private void ibGetLatest_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			OnFileGetLatestVersion();
		}

		private void ibHistory_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			OnFileHistory();
		}

		private void ibRemove_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			OnFileRemove();
		}

		private void ibChangeMode_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			SourceControl.MainPageStyle=(int)Common.sc.UIStyle.Simple;
			Response.Redirect("scMain.aspx");
		}

		private void ibUndoCheckOut_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			OnFileUndoCheckOut();
		}

		private void ibAdd_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			OnFileAdd();
		}

		private void ibAddSharedFolder_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Response.Redirect("Folder/AddShared.aspx");
		}

		private void ibAddSubscriptionFiles_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			OnSubscriptionFileAdd();
		}

		private void ibAddSubscriptionFilesRec_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			OnSubscriptionFileRecursiveAdd();
		}

		private void dgDetails_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			// Only item rows get the click handler. Header, footer, separator and pager rows are
			// left as they are.
			switch (e.Item.ItemType)
			{
				case ListItemType.Header:
				case ListItemType.Footer:
				case ListItemType.Separator:
				case ListItemType.Pager:
					return;
			}

			// ItemIndex counts data rows from 0 and is passed to ToggleRow for the row that was
			// clicked.
			e.Item.Attributes["onclick"]="ToggleRow("+e.Item.ItemIndex.ToString()+")";
		}

		private void ibTaskControl_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			OnTaskControl();
		}

		private void ibAdministration_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			OnAdministration();
		}

		/// <summary>
		/// The add-folder button runs the recursive add for the current folder rather than creating
		/// a new folder.
		/// </summary>
		private void ibAddFolder_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			OnFileRecursiveAdd();
		}

		private void ibFind_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			OnFileFind();
		}

		/// <summary>
		/// This is the handler that InitializeComponent attaches to ibHistory.
		/// </summary>
		private void ibHistory_Click_1(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			OnFileHistory();
		}

		private void ibHome_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			OnHomePage();
		}
	}
}
