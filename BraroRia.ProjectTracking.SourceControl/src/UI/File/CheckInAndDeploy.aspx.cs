/*
 * Code-behind for a page that checks files in and deploys them through either a server-side or a
 * client-side deploy control, picked with rbFrom. Changing rbFrom shows the matching control,
 * turns its HasCondition on and rebinds. The submit button turns HasCondition off on the chosen
 * control and rebinds. It then either deploys from the server or raises DoClientDeploy.
 * Afterwards, unless TaskChooser1 is on its default, the comment text is stored against the chosen
 * task.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using BraroRia.ProjectTracking.Common.Data;
using BraroRia.ProjectTracking.SourceControl;
using BraroRia.ProjectTracking.SourceControl.Library;
using BraroRia.ProjectTracking.SourceControl.Templates;

namespace BraroRia.ProjectTracking.SourceControl.UI.File
{
	/// <summary>
	/// Summary description for CheckInAndDeploy.
	/// </summary>
	public class CheckInAndDeploy : scPage
	{
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.TextBox tbComment;
		protected System.Web.UI.WebControls.Button btnCheckInSrv;
		protected System.Web.UI.HtmlControls.HtmlForm frmCheckIn;
		protected ds.dsUserProjectPath dsUserProjectPath;
		protected System.Data.SqlClient.SqlDataAdapter daFileList;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand2;
		protected System.Data.SqlClient.SqlConnection dbc;
		protected System.Data.SqlClient.SqlDataAdapter daUserProjectPath;
		protected System.Data.SqlClient.SqlCommand sqlInsertCommand2;
		protected System.Data.SqlClient.SqlCommand sqlCommand1;
		protected ds.dsFileList dsFileList;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnOk;
		protected System.Web.UI.WebControls.Label lblFrom;
		protected System.Web.UI.WebControls.RadioButtonList rbFrom;
		protected System.Web.UI.WebControls.Button btnBack;

		protected DeployFromServer DeployFromServer1;
		protected DeployFromClient DeployFromClient1;
		protected TaskChooser TaskChooser1;
		

		/// <summary>
		/// Runs on every request; the error label is hidden first so an earlier message does not
		/// linger unless a handler sets it again.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			this.lblError.Visible = false;

			if (!IsPostBack)
			{
				this.DeployFromServer1.VisibleButtons = false;
				this.DeployFromServer1.HasCondition = true;
				this.DeployFromClient1.VisibleButtons = false;
			}
		}

		/// <summary>
		/// A page object lives for one request, so this is false except on the request where the
		/// Client branch of btnCheckInSrv_Click sets it.
		/// </summary>
		bool _DoClientDeploy = false;
		public bool DoClientDeploy
		{
			get {return this._DoClientDeploy;}
		}

		/// <summary>
		/// Only the exact value "Server" picks the server control's grid, so "Client", an empty
		/// selection or any other value yields the client control's grid.
		/// </summary>
		public string GetGridId
		{
			get
			{
				if (this.rbFrom.SelectedValue == "Server")
					return this.DeployFromServer1.GridClientID;
				else
					return this.DeployFromClient1.GridClientID;
			}
		}

		protected override string GetPageName()
		{
			return "Check-In and Deploy File(s)";
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit so the data objects exist and the Load and
		/// click handlers are attached before those events are raised.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			this.InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Configuration.AppSettingsReader settingsReader = new System.Configuration.AppSettingsReader();
			this.dsUserProjectPath = new ds.dsUserProjectPath();
			this.daFileList = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand2 = new System.Data.SqlClient.SqlCommand();
			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.daUserProjectPath = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlInsertCommand2 = new System.Data.SqlClient.SqlCommand();
			this.sqlCommand1 = new System.Data.SqlClient.SqlCommand();
			this.dsFileList = new ds.dsFileList();
			((System.ComponentModel.ISupportInitialize)(this.dsUserProjectPath)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsFileList)).BeginInit();
			this.rbFrom.SelectedIndexChanged += new System.EventHandler(this.rbFrom_SelectedIndexChanged);
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			this.btnCheckInSrv.Click += new System.EventHandler(this.btnCheckInSrv_Click);
			// 
			// dsUserProjectPath
			// 
			this.dsUserProjectPath.DataSetName = "dsUserProjectPath";
			this.dsUserProjectPath.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// daFileList
			// 
			this.daFileList.SelectCommand = this.sqlSelectCommand2;
			this.daFileList.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																								  new System.Data.Common.DataTableMapping("Table", "sp_scGetFileList", new System.Data.Common.DataColumnMapping[] {
																																																	   new System.Data.Common.DataColumnMapping("IdFile", "IdFile"),
																																																	   new System.Data.Common.DataColumnMapping("Relative Path", "Relative Path"),
																																																	   new System.Data.Common.DataColumnMapping("Full Path", "Full Path"),
																																																	   new System.Data.Common.DataColumnMapping("MD5", "MD5")})});
			// 
			// sqlSelectCommand2
			// 
			this.sqlSelectCommand2.CommandText = "[sp_scGetRecursiveCheckInList]";
			this.sqlSelectCommand2.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand2.Connection = this.dbc;
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FolderId", System.Data.SqlDbType.Int, 4));
			// 
			// dbc
			// 
			this.dbc.ConnectionString = ((string)(settingsReader.GetValue("ConnectionString", typeof(string))));
			// 
			// daUserProjectPath
			// 
			this.daUserProjectPath.InsertCommand = this.sqlInsertCommand2;
			this.daUserProjectPath.SelectCommand = this.sqlCommand1;
			this.daUserProjectPath.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																										new System.Data.Common.DataTableMapping("Table", "sp_scUserProjectPathGet", new System.Data.Common.DataColumnMapping[] {
																																																					   new System.Data.Common.DataColumnMapping("UserId", "UserId"),
																																																					   new System.Data.Common.DataColumnMapping("ProjectId", "ProjectId"),
																																																					   new System.Data.Common.DataColumnMapping("RootPath", "RootPath")})});
			// 
			// sqlInsertCommand2
			// 
			this.sqlInsertCommand2.CommandText = "[sp_scUserProjectPathInsert]";
			this.sqlInsertCommand2.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlInsertCommand2.Connection = this.dbc;
			this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4, "UserId"));
			this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4, "ProjectId"));
			this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RootPath", System.Data.SqlDbType.NVarChar, 200, "RootPath"));
			// 
			// sqlCommand1
			// 
			this.sqlCommand1.CommandText = "[sp_scUserProjectPathGet]";
			this.sqlCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlCommand1.Connection = this.dbc;
			this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4));
			// 
			// dsFileList
			// 
			this.dsFileList.DataSetName = "dsFileList";
			this.dsFileList.Locale = new System.Globalization.CultureInfo("en-US");
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsUserProjectPath)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsFileList)).EndInit();

		}
		#endregion

		/// <summary>
		/// With no rbFrom selection neither case matches, no deploy runs, and the method goes
		/// straight to the task comment.
		/// </summary>
		private void btnCheckInSrv_Click(object sender, System.EventArgs e)
		{
			switch (this.rbFrom.SelectedValue)
			{
				case "Client":
					this.DeployFromClient1.HasCondition = false;
					this.DataBind();
					_DoClientDeploy = true;
					break;

				case "Server":
					this.DeployFromServer1.HasCondition = false;
					this.DataBind();
					this.DeployFromServer1.Deploy();
					break;
			}

			// Runs whether or not a deploy branch was taken; the comment is stored with type code
			// FILE and the current user's ID.
			if (!TaskChooser1.SelectedDefault)
			{
				SqlCommand cmd = new SqlCommand();
				cmd.Connection = Utility.GetSqlConnection();
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "sp_tmTaskCommentInsert";
				cmd.Parameters.Add("@TaskId",TaskChooser1.TaskId);
				cmd.Parameters.Add("@UserId",BraroRia.ProjectTrackingState.User.UserId);
				cmd.Parameters.Add("@Comment",this.tbComment.Text );
				cmd.Parameters.Add("@CommentTypeCode","FILE" );
				try
				{
					cmd.Connection.Open();
					cmd.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					// A failed insert is shown in lblError instead of propagating, and finally
					// closes the connection even if Open failed.
					this.lblError.Text = ex.Message;
					this.lblError.Visible = true;
				}
				finally
				{
					cmd.Connection.Close();
				}

			}



		}

		/// <summary>
		/// Binding errors from either branch are caught and shown in lblError.
		/// </summary>
		private void rbFrom_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				switch (this.rbFrom.SelectedValue)
				{
					case "Client":
						this.DeployFromClient1.Visible = true;
						this.DeployFromClient1.HasCondition = true;
						this.DeployFromServer1.Visible = false;
						this.DataBind();
						break;
					case "Server":
						this.DeployFromClient1.Visible = false;
						this.DeployFromServer1.Visible = true;
						this.DeployFromServer1.HasCondition = true;
						this.DataBind();
						break;

				}
				}
			catch (Exception ex) 
			{
				this.lblError.Text = ex.Message;
				this.lblError.Visible = true;
			}


		}

		private void btnBack_Click(object sender, System.EventArgs e)
		{
			this.NavigateBack();
		}
}
}
