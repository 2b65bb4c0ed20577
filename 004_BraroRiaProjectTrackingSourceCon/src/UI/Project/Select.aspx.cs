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
		protected DropDownList ddlProjects;
		protected Button btnOk, btnCancel;

		protected override string GetPageName() { return "Select Project"; }

		protected override bool AutoCheckUser() { return false; }

		override protected void OnInit(EventArgs e)
		{
			btnOk.Click += new EventHandler(btnOk_Click);
			btnCancel.Click += new EventHandler(btnCancel_Click);
			Load += new EventHandler(Page_Load);
			base.OnInit(e);
		}

		private void Page_Load(object sender, EventArgs e)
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

		private void btnOk_Click(object sender, EventArgs e)
		{
			SourceControl.CurrentProject = int.Parse(ddlProjects.SelectedValue);
			SourceControl.CurrentFolder = -1;
			Response.Redirect("../scMainFull.aspx");
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			NavigateBack();
		}
	}
}
