namespace BraroRia.ProjectTracking.SourceControl.UI.Build
{
	using System;
	using System.Data;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using BraroRia.ProjectTracking.Common.Data;
	using BraroRia.ProjectTracking.SourceControl.Templates;

	/// <summary>
	/// Runs the build ?BuildId= through the client component (script btnOk_onclick): Build() gets the
	/// build command and folder, the download and upload URLs and the build's file revisions
	/// (sp_scGetBuild), and uploads the output to Client/Upload.aspx; then back. Get.aspx uses
	/// the same data for the output files. A row's id is "-1&amp;RevisionId=n" (see Deploy).
	/// </summary>
	public class Build : scPage
	{
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnOk;
		protected System.Web.UI.WebControls.Button btnOkSrv;
		protected System.Web.UI.WebControls.Button btnBack;
		protected System.Web.UI.WebControls.DataGrid dgFiles;
		protected System.Data.DataSet dsBuild;
		protected System.Data.DataSet dsFiles;

		protected override string GetPageName()
		{
			return "Build";
		}

		/// <summary>
		/// The result set of sp_scGetBuild that the page lists: the build's file revisions. Get
		/// lists the output files.
		/// </summary>
		protected virtual string FilesTable
		{
			get
			{
				return "Table";
			}
		}

		protected virtual string NoFilesMessage
		{
			get
			{
				return "The build has no files.";
			}
		}

		protected DataRow Row
		{
			get
			{
				return dsBuild.Tables[0].Rows[0];
			}
		}

		protected string Folder
		{
			get
			{
				return Row["BuildFolder"].ToString().TrimEnd('\\', '/');
			}
		}

		protected string UploadQuery
		{
			get
			{
				return "?UserId=" + SourceControl.CurrentUser.UserId + "&BuildId=" + Row["IdBuild"] + "&BuildFolder=" + Server.UrlEncode(Folder);
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			btnOk.Attributes["onclick"] = "if (btnOk_onclick()) " + GetPostBackEventReference(btnOkSrv, "");
			if (IsPostBack) return;
			SqlProcedure proc = new SqlProcedure("sp_scBuildGet");
			proc.AddParameter("@BuildId", SqlDbType.Int, int.Parse(Request["BuildId"]));
			proc.FillDataset(dsBuild);
			proc = new SqlProcedure("sp_scGetBuild");
			proc.AddParameter("@UserId", SqlDbType.Int, SourceControl.CurrentUser.UserId);
			proc.AddParameter("@BuildId", SqlDbType.Int, int.Parse(Request["BuildId"]));
			proc.AddParameter("@RelativePath", SqlDbType.Bit, true);
			proc.FillDataset(dsFiles);
			if (dsBuild.Tables[0].Rows.Count == 0 || dsFiles.Tables[FilesTable].Rows.Count == 0)
			{
				lblError.Text = dsBuild.Tables[0].Rows.Count == 0 ? "Please select a build first." : NoFilesMessage;
				btnOk.Visible = false;
				return;
			}
			DataBind();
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
			this.dsBuild = new System.Data.DataSet();
			this.dsFiles = new System.Data.DataSet();
			this.btnOkSrv.Click += new System.EventHandler(this.Back);
			this.btnBack.Click += new System.EventHandler(this.Back);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>The component has done its part (btnOkSrv), or the user goes back.</summary>
		private void Back(object sender, System.EventArgs e)
		{
			NavigateBack();
		}
	}
}
