/*
 * Moves the current folder of the current project under another folder of that project. On first
 * load, Page_Load puts the folder's relative path, HTML-encoded, into a label and fills a
 * drop-down with the project's folders. The OK handler loads the folder list again and moves each
 * row whose RelativePath equals the decoded label text under the selected destination. It then
 * navigates back, or shows the error and stays on the page. Both handlers share the connection
 * dbc, opening it themselves and closing it in a finally block.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.Folder {
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Collections;

	public class Move : BraroRia.ProjectTracking.SourceControl.Templates.scPage {
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.HtmlControls.HtmlForm frmProjectDelete;
		protected System.Web.UI.WebControls.Label lblWarning;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsProject dsProject;
		protected System.Data.SqlClient.SqlDataAdapter daProject;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Data.SqlClient.SqlCommand sqlDeleteCommand1;
		protected System.Data.SqlClient.SqlConnection dbc;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Label lblDestinationfolder;
		protected System.Web.UI.WebControls.DropDownList ddlDestinationfolder;
		protected System.Web.UI.WebControls.Label lblFolderName;

		protected int iIdFolder=-1;
		protected ArrayList FoldersList=new ArrayList();

		protected override string GetPageName() { return @"Delete Folder";	}
		/// <summary>
		/// The work is done only on the first request. Binding the drop-down again on a postback
		/// would reset the user's choice before btnOk_Click reads SelectedValue.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e) {
			if (!IsPostBack) {
				try {
					dbc.Open();
					SqlCommand cmd=new SqlCommand("sp_scGetFolderRelativePath",dbc);
					cmd.CommandType=CommandType.StoredProcedure;
					cmd.Parameters.Add(new SqlParameter("@FolderId",SqlDbType.Int)).Value=SourceControl.CurrentFolder;
					// If the procedure returns no value, ToString throws here and the catch
					// reports it.
					lblFolderName.Text=System.Web.HttpUtility.HtmlEncode(cmd.ExecuteScalar().ToString());
					SqlCommand cmd2=new SqlCommand("sp_scGetFoldersForProject",dbc);
					cmd2.CommandType=CommandType.StoredProcedure;
					cmd2.Parameters.Add(new SqlParameter("@ProjectId",SqlDbType.Int)).Value=SourceControl.CurrentProject;
					SqlDataAdapter da=new SqlDataAdapter(cmd2);
					DataSet ds=new DataSet();
					da.Fill(ds);
					ddlDestinationfolder.DataSource=ds;
					// The value comes from the first column and the text from the fourth, so this
					// depends on the column order the procedure returns.
					ddlDestinationfolder.DataValueField=ds.Tables[0].Columns[0].ColumnName;
					ddlDestinationfolder.DataTextField=ds.Tables[0].Columns[3].ColumnName;
					ddlDestinationfolder.DataBind();
				}
				catch(Exception ex){
					lblError.Text=ex.Message;
					lblError.Visible=true;
					// On a load failure, OK is hidden so nothing can be posted from a half-filled
					// page.
					btnOk.Visible=lblFolderName.Visible=lblWarning.Visible=false;
				}
				finally {
					// This runs whether or not loading succeeded, so the shared connection is
					// closed before the page renders.
					dbc.Close();
				}
			}//if  
		}//load

		private void ShowError(bool bShow) {
		}

		/// <summary>
		/// InitializeComponent creates dbc, reads its connection string from the "ConnectionString"
		/// app setting and attaches Page_Load and both click handlers. Without it, Page_Load would
		/// not run and dbc would be null.
		/// </summary>
		protected override void OnInit(EventArgs e) {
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
			this.dsProject = new BraroRia.ProjectTracking.SourceControl.ds.dsProject();
			this.daProject = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlDeleteCommand1 = new System.Data.SqlClient.SqlCommand();
			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			((System.ComponentModel.ISupportInitialize)(this.dsProject)).BeginInit();
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// dsProject
			// 
			this.dsProject.DataSetName = "dsProject";
			this.dsProject.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// daProject
			// 
			this.daProject.DeleteCommand = this.sqlDeleteCommand1;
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
			// 
			// sqlDeleteCommand1
			// 
			this.sqlDeleteCommand1.CommandText = "[sp_scProjectDelete]";
			this.sqlDeleteCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlDeleteCommand1.Connection = this.dbc;
			this.sqlDeleteCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlDeleteCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdProject", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "IdProject", System.Data.DataRowVersion.Original, null));
			this.sqlDeleteCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DeleteCommonProject", System.Data.SqlDbType.Bit, 1, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Original, null));
			// 
			// dbc
			// 
			this.dbc.ConnectionString = ((System.String)(configurationAppSettings.GetValue("ConnectionString",typeof(System.String))));
			// 
			// sqlSelectCommand1
			// 
			this.sqlSelectCommand1.CommandText = "[sp_scProjectGet]";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.dbc;
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdProject", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsProject)).EndInit();
		}

		private void btnOk_Click(object sender, System.EventArgs e) {
			// This is the default text; the catch replaces it with the exception message.
			lblError.Text="Can't move folder because unexpected error occurred.";
			// Only the catch clears this flag. If no row matches the label path, nothing is moved
			// and the page still navigates back.
			bool bMoved=true;
			try {
				dbc.Open();
				SqlCommand cmd=new SqlCommand("sp_scGetFoldersForProject",dbc);
				cmd.CommandType=CommandType.StoredProcedure;
				cmd.Parameters.Add(new SqlParameter("@ProjectId",SqlDbType.Int)).Value=SourceControl.CurrentProject;
				SqlDataAdapter da=new SqlDataAdapter(cmd);
				DataSet ds=new DataSet();
				da.Fill(ds);
				// This is the path shown on the label, filled on first load and kept across the
				// postback by view state.
				string sFolderPath=System.Web.HttpUtility.HtmlDecode(lblFolderName.Text);
				string sRowPath;
				// The comparison is exact, case-sensitive string equality. Every matching row is
				// moved.
				foreach(DataRow row in ds.Tables[0].Rows) {
					sRowPath=row["RelativePath"].ToString();
					// The row of the selected folder is moved under the chosen destination folder;
					// the folders and files below it move with it. The procedure refuses the root
					// and a destination inside the folder.
					if (sRowPath==sFolderPath) {
						SqlCommand cmd3=new SqlCommand("sp_scFolderMove",dbc);
						cmd3.CommandType=CommandType.StoredProcedure;
						cmd3.Parameters.Add(new SqlParameter("@IdFolder",SqlDbType.Int)).Value=row["IdFolder"];
						// int.Parse throws on a non-numeric value. The catch shows that error like
						// any other failure.
						cmd3.Parameters.Add(new SqlParameter("@DestFolderId",SqlDbType.Int)).Value=int.Parse(ddlDestinationfolder.SelectedValue);
						cmd3.ExecuteNonQuery();
					}
				}
			}
			catch(Exception ex){
				lblError.Visible=true;
				lblError.Text=ex.Message;
				bMoved=false;
			}
			finally {
				// The connection is closed before NavigateBack runs, whether or not the move
				// succeeded.
				dbc.Close();
			}
			// A failure stays on the page with its message.
			if (bMoved) NavigateBack();
		}

		/// <summary>
		/// Cancel leaves without opening the connection or changing any data.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e) {
			NavigateBack();
		}
	}
}//namespace
