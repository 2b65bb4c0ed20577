namespace BraroRia.ProjectTracking.SourceControl.UI.Build
{
	using System;
	using System.Data;
	using System.Text;
	using System.Web.UI.WebControls;
	using BraroRia.ProjectTracking.Common.Data;
	using BraroRia.ProjectTracking.SourceControl.Templates;

	/// <summary>
	/// Deploys a build of the project ?ProjectId= (?BuildId=, else the one chosen) from the server
	/// into the user's deploy folder (sp_scGetDeploy): ServerDeployItem.Deploy gets a line per file
	/// revision of the build (sp_scGetBuild) and ServerDeployProgressCtrl shows the progress.
	/// A line's id is "-1&amp;RevisionId=n": the client component asks Client/Download.aspx for
	/// "&amp;FileId=" + id, so the page gets the build's revision, not the file's latest one.
	/// </summary>
	public class Deploy : scPage
	{
		protected System.Web.UI.WebControls.DropDownList ddlBuild;
		protected System.Web.UI.WebControls.Label lblDeployURL;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.DataGrid dgFiles;
		protected System.Web.UI.WebControls.Button btnDeploy;
		protected System.Web.UI.WebControls.Button btnBack;
		protected BraroRia.ProjectTracking.SourceControl.UI.Build.ServerDeployProgressCtrl ServerDeployProgressCtrl1;
		protected System.Data.DataSet dsFiles;

		protected override string GetPageName()
		{
			return "Deploy Build";
		}

		private int ProjectId
		{
			get
			{
				return int.Parse(Request["ProjectId"]);
			}
		}

		private string DeployFolder()
		{
			SqlProcedure proc = Procedure("sp_scGetDeploy");
			proc.AddParameter("@ProjectId", SqlDbType.Int, ProjectId);
			DataTable t = new DataTable();
			proc.FillDataTable(t);
			return t.Rows.Count == 0 ? "" : t.Rows[0]["DeployURL"].ToString().Trim();
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (IsPostBack) return;
			SqlProcedure proc = Procedure("sp_scBuildGetAllForProject");
			proc.AddParameter("@ProjectId", SqlDbType.Int, ProjectId);
			DataTable builds = new DataTable();
			proc.FillDataTable(builds);
			ddlBuild.DataSource = builds;
			ddlBuild.DataBind();
			if (Request["BuildId"] != null && ddlBuild.Items.FindByValue(Request["BuildId"]) != null)
				ddlBuild.SelectedValue = Request["BuildId"];
			lblDeployURL.Text = DeployFolder();
			BindFiles();
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.dsFiles = new System.Data.DataSet();
			this.ddlBuild.SelectedIndexChanged += new System.EventHandler(this.ddlBuild_SelectedIndexChanged);
			this.btnDeploy.Click += new System.EventHandler(this.btnDeploy_Click);
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void BindFiles()
		{
			if (ddlBuild.SelectedItem == null) return;
			SqlProcedure proc = Procedure("sp_scGetBuild");
			proc.AddParameter("@BuildId", SqlDbType.Int, int.Parse(ddlBuild.SelectedValue));
			proc.AddParameter("@RelativePath", SqlDbType.Bit, true);
			proc.FillDataset(dsFiles);
			dgFiles.DataBind();
		}

		private void ddlBuild_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			BindFiles();
		}

		private void btnDeploy_Click(object sender, System.EventArgs e)
		{
			string folder = DeployFolder();
			BindFiles();
			StringBuilder lines = new StringBuilder();
			if (dsFiles.Tables.Count > 0)
				foreach (DataRow row in dsFiles.Tables[0].Rows)
					lines.Append(row["File Name"] + "?-1&RevisionId=" + row["IdRevision"] + "*" + row["MD5Sum"] + "\r\n");
			if (folder == "")
				lblError.Text = "Please set your deploy folder first.";
			else if (lines.Length == 0)
				lblError.Text = "Please select a build with files.";
			else if (ServerDeployItem.Current != null && ServerDeployItem.Current.Executing)
				lblError.Text = "A deployment is running already.";
			else
			{
				string url = Request.Url.AbsoluteUri;
				url = url.Substring(0, url.IndexOf("/UI/")) + "/Client/Download.aspx?type=auto&usr=" + Server.UrlEncode(ProjectTrackingState.User.UserName) + "&pwd=" + ProjectTrackingState.User.Password;
				ServerDeployItem.Current = new ServerDeployItem();
				ServerDeployItem.Current.Deploy(ProjectId, int.Parse(ddlBuild.SelectedValue), ProjectTrackingState.User.UserId, url, folder, lines.ToString());
				ServerDeployProgressCtrl1.DeployKey = "Deploy_" + ProjectTrackingState.User.UserName;
				ServerDeployProgressCtrl1.Visible = true;
				ServerDeployProgressCtrl1.DataBind();
				btnDeploy.Enabled = false;
			}
		}

		private void btnBack_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}
	}
}
