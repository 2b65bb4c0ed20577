/*
 * Lists the file types. InitializeComponent builds an adapter over sp_scFileTypeGetAll and a typed
 * dsFileType dataset. Page_Load fills and binds them on the first request only; Back returns.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.Configure.File
{
	using System;
	using System.Web.UI.WebControls;

	/// <summary>
	/// The file types (sp_scFileTypeGetAll), each linked to TypesUpdate.aspx, which returns here
	/// after a save; the markup links to TypesAdd.aspx.
	/// </summary>
	public class Types : BraroRia.ProjectTracking.SourceControl.Templates.scPage
	{
		protected System.Web.UI.WebControls.DataGrid dgTypes;
		protected System.Web.UI.WebControls.Button btnBack;
		protected System.Web.UI.HtmlControls.HtmlForm frm;
		protected System.Data.SqlClient.SqlDataAdapter daTypes;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsFileType dsFileType;

		protected override string GetPageName()
		{
			return "File Types";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				// The adapter's table mapping sends the procedure's first result set into
				// dsFileType's sp_scFileTypeGetAll table rather than a new table named Table.
				daTypes.Fill(dsFileType);
				DataBind();
			}
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("[sp_scFileTypeGetAll]", Utility.GetSqlConnection());
			cmd.CommandType = System.Data.CommandType.StoredProcedure;
			this.daTypes = new System.Data.SqlClient.SqlDataAdapter(cmd);
			this.daTypes.TableMappings.Add("Table", "sp_scFileTypeGetAll");
			this.dsFileType = new BraroRia.ProjectTracking.SourceControl.ds.dsFileType();
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void btnBack_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}
	}
}
