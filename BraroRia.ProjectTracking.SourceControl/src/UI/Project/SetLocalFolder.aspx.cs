namespace BraroRia.ProjectTracking.SourceControl.UI.Project
{
	using System;
	using System.Data;
	using System.Web.UI.WebControls;
	using BraroRia.ProjectTracking.Common.Data;
	using BraroRia.ProjectTracking.SourceControl.Templates;

	/// <summary>
	/// The user's local working folder for the project ?IdProject=: shown from
	/// sp_scUserProjectPathGet, stored with sp_scUserProjectPathInsert, then back.
	/// </summary>
	public class SetLocalFolder : scPage
	{
		protected System.Web.UI.WebControls.TextBox tbRootPath;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.WebControls.Button btnCancel;

		protected override string GetPageName()
		{
			return "Set Local Folder";
		}

		private int ProjectId
		{
			get
			{
				return int.Parse(Request["IdProject"]);
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (IsPostBack) return;
			DataTable path = new DataTable();
			SqlProcedure proc = Procedure("sp_scUserProjectPathGet");
			proc.AddParameter("@ProjectId", SqlDbType.Int, ProjectId);
			proc.FillDataTable(path);
			if (path.Rows.Count > 0) tbRootPath.Text = path.Rows[0]["RootPath"].ToString().Trim();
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
			if (!IsValid || tbRootPath.Text.Trim().Length == 0) return;
			SqlProcedure proc = Procedure("sp_scUserProjectPathInsert");
			proc.AddParameter("@ProjectId", SqlDbType.Int, ProjectId);
			proc.AddParameter("@RootPath", SqlDbType.NVarChar, tbRootPath.Text.Trim(), 200);
			try
			{
				proc.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				lblError.Text = ex.Message;
				return;
			}
			NavigateBack();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}
	}
}
