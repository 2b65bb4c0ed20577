namespace BraroRia.ProjectTracking.SourceControl.UI.Project
{
	using System;
	using System.Data;
	using System.Web.UI.WebControls;
	using BraroRia.ProjectTracking.Common.Data;
	using BraroRia.ProjectTracking.SourceControl.Templates;

	/// <summary>
	/// Choose the current project among the user's projects (sp_scProjectGetUser), then back to
	/// the main screen. No page right: the page is where a user without a current project goes.
	/// </summary>
	public class Select : scPage
	{
		protected System.Web.UI.WebControls.DropDownList ddlProjects;
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.WebControls.Button btnCancel;

		protected override string GetPageName()
		{
			return "Select Project";
		}

		protected override bool AutoCheckUser()
		{
			return false;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (IsPostBack) return;
			SqlProcedure proc = new SqlProcedure("sp_scProjectGetUser");
			proc.AddParameter("@IdUser", SqlDbType.Int, SourceControl.CurrentUser.UserId);
			DataTable projects = new DataTable();
			proc.FillDataTable(projects);
			ddlProjects.DataSource = projects;
			ddlProjects.DataBind();
			ListItem current = ddlProjects.Items.FindByValue(SourceControl.CurrentProject.ToString());
			if (current != null) current.Selected = true;
			btnOk.Enabled = ddlProjects.Items.Count > 0;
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
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			SourceControl.CurrentProject = int.Parse(ddlProjects.SelectedValue);
			SourceControl.CurrentFolder = -1;
			Response.Redirect("../scMainFull.aspx");
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}
	}
}
