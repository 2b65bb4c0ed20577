/*
 * Shows one project and its builds, with the project chosen by the ProjectId query value. On the
 * first request DataBind fills dsProject through daProject, and the base binding then raises the
 * grid's DataBinding event, where OnDataBindGrid fills dsBuildAllForProject through daBuild. The
 * selected grid row's first cell carries the build id. Most buttons pass that id with ProjectId to
 * sibling pages, while delete and clear-files run stored procedures on the shared connection dbc
 * and rebind. OnPreRender enables the row buttons only while a row is selected.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.Build
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;
	using System.Resources;
	using System.Configuration;

	public class Manage : BraroRia.ProjectTracking.SourceControl.Templates.scPage
	{
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label Label3;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsProject dsProject;
		protected System.Data.SqlClient.SqlDataAdapter daProject;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Data.SqlClient.SqlConnection dbc;
		protected System.Web.UI.WebControls.Label lblProjectName;
		protected System.Web.UI.WebControls.Label lblProjectDescription;
		protected System.Web.UI.HtmlControls.HtmlForm frmEdit;
		protected System.Web.UI.WebControls.Button btnGet;
		protected System.Web.UI.WebControls.Button btnDelete;
		protected System.Web.UI.WebControls.Button btnBack;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.DataGrid dgBuilds;
		protected System.Web.UI.WebControls.Button btnNew;
		protected System.Web.UI.WebControls.Button btnBuild;
		protected System.Web.UI.WebControls.Button btnDeploy;
		protected System.Web.UI.WebControls.Button btnEdit;
		protected System.Web.UI.WebControls.Button btnClearBuild;
		protected System.Data.SqlClient.SqlCommand cmdBuildDeleteBuildFiles;
		protected BraroRia.ProjectTracking.SourceControl.ds.BuildAllForProject dsBuildAllForProject;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand3;
		protected System.Data.SqlClient.SqlCommand sqlDeleteCommand2;
		protected System.Web.UI.WebControls.Button btnDeploySetup;
		protected System.Data.SqlClient.SqlDataAdapter daBuild;

		/// <summary>
		/// Returns -1 when the query has no ProjectId; a non-numeric value such as "abc" makes
		/// Int32.Parse throw a FormatException.
		/// </summary>
		protected int ProjectId
		{
			get
			{
				if (Request["ProjectId"] == null)
					return -1;

				return Int32.Parse(Request["ProjectId"]);
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Binding runs only on the first GET; postbacks keep the grid and labels from view
			// state. Any error from the fills shows in lblError, and the finally closes dbc in
			// every case.
			if (!IsPostBack)
			{
				lblError.Visible = false;
				try
				{
					DataBind();
				}
				catch (Exception ex)
				{
					lblError.Text = ex.Message;
					lblError.Visible = true;
				}
				finally
				{
					dbc.Close();
				}
			}
		}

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
   this.dsProject = new BraroRia.ProjectTracking.SourceControl.ds.dsProject();
   this.daProject = new System.Data.SqlClient.SqlDataAdapter();
   this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
   this.dbc = new System.Data.SqlClient.SqlConnection();
   this.cmdBuildDeleteBuildFiles = new System.Data.SqlClient.SqlCommand();
   this.dsBuildAllForProject = new BraroRia.ProjectTracking.SourceControl.ds.BuildAllForProject();
   this.sqlSelectCommand3 = new System.Data.SqlClient.SqlCommand();
   this.sqlDeleteCommand2 = new System.Data.SqlClient.SqlCommand();
   this.daBuild = new System.Data.SqlClient.SqlDataAdapter();
   ((System.ComponentModel.ISupportInitialize)(this.dsProject)).BeginInit();
   ((System.ComponentModel.ISupportInitialize)(this.dsBuildAllForProject)).BeginInit();
   this.dgBuilds.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgBuilds_PageIndexChanged);
   this.dgBuilds.DataBinding += new System.EventHandler(this.OnDataBindGrid);
   this.dgBuilds.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgBuilds_ItemDataBound);
   this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
   this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
   this.btnGet.Click += new System.EventHandler(this.btnGet_Click);
   this.btnBuild.Click += new System.EventHandler(this.btnBuild_Click);
   this.btnClearBuild.Click += new System.EventHandler(this.btnClearBuild_Click);
   this.btnDeploy.Click += new System.EventHandler(this.btnDeploy_Click);
   this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
   this.btnDeploySetup.Click += new System.EventHandler(this.btnDeploySetup_Click);
   this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
   // 
   // dsProject
   // 
   this.dsProject.DataSetName = "dsProject";
   this.dsProject.Locale = new System.Globalization.CultureInfo("en-US");
   // 
   // daProject
   // 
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
   // sqlSelectCommand1
   // 
   this.sqlSelectCommand1.CommandText = "[sp_scProjectGet]";
   this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
   this.sqlSelectCommand1.Connection = this.dbc;
   this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
   this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdProject", System.Data.SqlDbType.Int, 4));
   this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
   // 
   // dbc
   // 
   this.dbc.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
   // 
   // cmdBuildDeleteBuildFiles
   // 
   this.cmdBuildDeleteBuildFiles.CommandText = "[sp_scBuildDeleteBuildFiles]";
   this.cmdBuildDeleteBuildFiles.CommandType = System.Data.CommandType.StoredProcedure;
   this.cmdBuildDeleteBuildFiles.Connection = this.dbc;
   this.cmdBuildDeleteBuildFiles.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
   this.cmdBuildDeleteBuildFiles.Parameters.Add(new System.Data.SqlClient.SqlParameter("@BuildId", System.Data.SqlDbType.Int, 4));
   // 
   // dsBuildAllForProject
   // 
   this.dsBuildAllForProject.DataSetName = "BuildAllForProject";
   this.dsBuildAllForProject.Locale = new System.Globalization.CultureInfo("en-US");
   // 
   // sqlSelectCommand3
   // 
   this.sqlSelectCommand3.CommandText = "[sp_scBuildGetAllForProject]";
   this.sqlSelectCommand3.CommandType = System.Data.CommandType.StoredProcedure;
   this.sqlSelectCommand3.Connection = this.dbc;
   this.sqlSelectCommand3.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
   this.sqlSelectCommand3.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4));
   this.sqlSelectCommand3.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
   // 
   // sqlDeleteCommand2
   // 
   this.sqlDeleteCommand2.CommandText = "[sp_scBuildDelete]";
   this.sqlDeleteCommand2.CommandType = System.Data.CommandType.StoredProcedure;
   this.sqlDeleteCommand2.Connection = this.dbc;
   this.sqlDeleteCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
   this.sqlDeleteCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdBuild", System.Data.SqlDbType.Int, 4));
   // 
   // daBuild
   // 
   this.daBuild.DeleteCommand = this.sqlDeleteCommand2;
   this.daBuild.SelectCommand = this.sqlSelectCommand3;
   this.daBuild.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																					  new System.Data.Common.DataTableMapping("Table", "sp_scBuildGetAllForProject", new System.Data.Common.DataColumnMapping[] {
																																													   new System.Data.Common.DataColumnMapping("IdBuild", "IdBuild"),
																																													   new System.Data.Common.DataColumnMapping("ProjectId", "ProjectId"),
																																													   new System.Data.Common.DataColumnMapping("Name", "Name"),
																																													   new System.Data.Common.DataColumnMapping("Description", "Description"),
																																													   new System.Data.Common.DataColumnMapping("Timestamp", "Timestamp"),
																																													   new System.Data.Common.DataColumnMapping("BuildCommand", "BuildCommand"),
																																													   new System.Data.Common.DataColumnMapping("BuildFolder", "BuildFolder"),
																																													   new System.Data.Common.DataColumnMapping("BuildStatus", "BuildStatus"),
																																													   new System.Data.Common.DataColumnMapping("ClearBuildFolder", "ClearBuildFolder"),
																																													   new System.Data.Common.DataColumnMapping("BuildStatusDescription", "BuildStatusDescription"),
																																													   new System.Data.Common.DataColumnMapping("DeployStatusDescription", "DeployStatusDescription"),
																																													   new System.Data.Common.DataColumnMapping("BuildFilesCount", "BuildFilesCount"),
																																													   new System.Data.Common.DataColumnMapping("BuildFilesSize", "BuildFilesSize"),
																																													   new System.Data.Common.DataColumnMapping("BuildFilesCompressedSize", "BuildFilesCompressedSize"),
																																													   new System.Data.Common.DataColumnMapping("TotalFilesCount", "TotalFilesCount"),
																																													   new System.Data.Common.DataColumnMapping("TotalFilesSize", "TotalFilesSize"),
																																													   new System.Data.Common.DataColumnMapping("TotalFilesCompressedSize", "TotalFilesCompressedSize")})});
   this.Load += new System.EventHandler(this.Page_Load);
   ((System.ComponentModel.ISupportInitialize)(this.dsProject)).EndInit();
   ((System.ComponentModel.ISupportInitialize)(this.dsBuildAllForProject)).EndInit();

		}

		/// <summary>
		/// Runs when the grid starts binding, so the builds are fetched just before the grid reads
		/// them. With no ProjectId it shows a message and returns, leaving dsBuildAllForProject
		/// unfilled. Fill opens and closes dbc itself when it is closed.
		/// </summary>
		private void OnDataBindGrid(object sender, System.EventArgs e)
		{
			if (ProjectId == -1)
			{
				lblError.Text = "Please select a project first.";
				lblError.Visible = true;
				return;
			}
			
			daBuild.SelectCommand.Parameters["@ProjectId"].Value = ProjectId;
			daBuild.SelectCommand.Parameters["@UserId"].Value = this.SourceControl.CurrentUser.UserId;
            daBuild.Fill(dsBuildAllForProject);
						
		}

		/// <summary>
		/// Runs after the click handlers, so the buttons reflect any selection change made in this
		/// postback, such as the move after a delete. With no selected row all six row buttons are
		/// disabled.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			btnGet.Enabled = btnDelete.Enabled = btnBuild.Enabled = btnDeploy.Enabled = btnEdit.Enabled = btnClearBuild.Enabled = (
                dgBuilds.Items.Count > 0 && dgBuilds.SelectedItem != null && 
                dgBuilds.SelectedIndex != -1);
			base.OnPreRender (e);
		}

		/// <summary>
		/// The project is filled before base.DataBind because the base call binds the page's
		/// controls, including the grid, whose DataBinding then fetches the builds.
		/// </summary>
		public override void DataBind()
		{
			daProject.SelectCommand.Parameters["@IdProject"].Value  = ProjectId;
			daProject.SelectCommand.Parameters["@UserId"].Value = this.SourceControl.CurrentUser.UserId;
            daProject.Fill(dsProject);

			base.DataBind();
		}

		private void btnGet_Click(object sender, System.EventArgs e)
		{
			if (dgBuilds.Items.Count <= 0 || dgBuilds.SelectedItem == null || dgBuilds.SelectedIndex == -1)
			{
				lblError.Text = "Plase select a build first.";
				lblError.Visible = true;
				return;
			}
			else
			{
				Response.Redirect("Get.aspx?ProjectId=" + ProjectId + "&BuildId=" + dgBuilds.SelectedItem.Cells[0].Text);
			}
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			if (dgBuilds.Items.Count <= 0 || dgBuilds.SelectedItem == null || dgBuilds.SelectedIndex == -1)
			{
				lblError.Text = "Plase select a build first.";
				lblError.Visible = true;
				return;
			}
			else
			{
				try
				{
					dbc.Open();
					SqlCommand sqlCommand = daBuild.DeleteCommand;

					sqlCommand.Parameters["@IdBuild"].Value	= dgBuilds.SelectedItem.Cells[0].Text;

					sqlCommand.ExecuteNonQuery();

					// A return of -1 leaves the grid and selection as they are and shows no
					// message; the finally still closes dbc.
					if ((int)sqlCommand.Parameters["@RETURN_VALUE"].Value == -1)
						return;

					// Keeps a nearby row selected after the delete. With one row the selection is
					// cleared, index 3 becomes 2, and index 0 stays 0 so the row that moves up is
					// selected.
					if (dgBuilds.Items.Count == 1)
						dgBuilds.SelectedIndex = -1;
					else if (dgBuilds.SelectedIndex > 0)
						dgBuilds.SelectedIndex -= 1;

					// Refreshes the project and, through the grid's DataBinding, the build list.
					DataBind();
				}
				catch (Exception ex)
				{
					lblError.Text = ex.Message;
					lblError.Visible = true;	
					return;				
				}
				finally
				{
					dbc.Close();
				}
			}
		}

		private void btnBack_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}

		private void dgBuilds_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			switch (e.Item.ItemType)
			{
				case ListItemType.Header:
				case ListItemType.Footer:
				case ListItemType.Pager:
					return;
			}

			// Header, footer and pager rows are skipped above because only item rows hold the
			// select LinkButton as the first control of the second cell. Its postback script is
			// put on the whole row so a click anywhere on the row selects it.
			LinkButton selectButton = (LinkButton)e.Item.Cells[1].Controls[0];
			e.Item.Attributes["onclick"] = this.Page.GetPostBackClientHyperlink(selectButton,"");
		}

		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			if (dgBuilds.Items.Count <= 0 || dgBuilds.SelectedItem == null || dgBuilds.SelectedIndex == -1)
			{
				lblError.Text = "Plase select a build first.";
				lblError.Visible = true;
				return;
			}
			else
			{
				Response.Redirect("Edit.aspx?ProjectId=" + ProjectId + "&BuildId=" + this.dgBuilds.SelectedItem.Cells[0].Text);
			}
		}

		private void btnNew_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("Edit.aspx?ProjectId=" + ProjectId);		
		}

		private void btnClearBuild_Click(object sender, System.EventArgs e)
		{
			lblError.Visible = false;
			
			if (dgBuilds.Items.Count <= 0 || dgBuilds.SelectedItem == null || dgBuilds.SelectedIndex == -1)
			{
				lblError.Text = "Plase select a build first.";
				lblError.Visible = true;
				return;
			}
			else
			{
				dbc.Open();
				try
				{				
					// Here the id is parsed, so non-numeric cell text throws and is reported like
					// any other error.
					cmdBuildDeleteBuildFiles.Parameters["@BuildId"].Value = Int32.Parse(dgBuilds.SelectedItem.Cells[0].Text);
					cmdBuildDeleteBuildFiles.ExecuteNonQuery();

					// Any nonzero return is turned into an exception so it reaches lblError
					// through the catch below.
					if ((int)cmdBuildDeleteBuildFiles.Parameters["@RETURN_VALUE"].Value != 0)
						throw new Exception("Internal error occurred.");

					// Rebinds only the grid, which refetches the builds through OnDataBindGrid;
					// the project details are not reloaded.
					dgBuilds.DataBind();
				}
				catch (Exception ex)
				{
					lblError.Text = ex.Message;
					lblError.Visible = true;
				}
				finally
				{
					dbc.Close();
				}
			}			
		}

		private void btnBuild_Click(object sender, System.EventArgs e)
		{
			if (dgBuilds.Items.Count <= 0 || dgBuilds.SelectedItem == null || dgBuilds.SelectedIndex == -1)
			{
				lblError.Text = "Plase select a build first.";
				lblError.Visible = true;
				return;
			}
			else
			{
				Response.Redirect("Build.aspx?ProjectId=" + ProjectId + "&BuildId=" + dgBuilds.SelectedItem.Cells[0].Text);
			}
		}

		private void btnDeploy_Click(object sender, System.EventArgs e)
		{
			if (dgBuilds.Items.Count <= 0 || dgBuilds.SelectedItem == null || dgBuilds.SelectedIndex == -1)
			{
				lblError.Text = "Plase select a build first.";
				lblError.Visible = true;
				return;
			}
			else
			{
				Response.Redirect("Deploy.aspx?ProjectId=" + ProjectId + "&BuildId=" + this.dgBuilds.SelectedItem.Cells[0].Text);
			}		
		}

		private void btnDeploySetup_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("DeploySetup.aspx?ProjectId=" + ProjectId);		
		}

		private void dgBuilds_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			// The page index must be set before rebinding, which refetches the builds through
			// OnDataBindGrid.
			dgBuilds.CurrentPageIndex = e.NewPageIndex;
			dgBuilds.DataBind();
		}
	}
}
