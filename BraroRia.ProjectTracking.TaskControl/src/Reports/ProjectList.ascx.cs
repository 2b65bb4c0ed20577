/*
 * Check box list of the projects the current user may see, loaded once per page visit from
 * sp_tmGetProjectsForUser and filtered by RightName when one is set. The current project is
 * pre-ticked, and the column count grows with the number of projects. Pages read the ticked ids
 * through SelectedProjects.
 */
namespace BraroRia.ProjectTracking.TaskControl.Reports
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	///		Summary description for ProjectList.
	/// </summary>
	public class ProjectList : UserControlBase
	{
		protected System.Web.UI.WebControls.Label Label11;
		protected System.Web.UI.WebControls.CheckBoxList cblProjects;

		/// <summary>
		/// Ids of ticked items are joined by commas in list order: ticking 4 and 9 gives "4,9", and
		/// ticking none gives "".
		/// </summary>
		public string SelectedProjects
		{
			get
			{
				string projects = "";
				for ( int i = 0 ; i < cblProjects.Items.Count; i++ )
				{
					if ( cblProjects.Items[i].Selected == true)
					{
						projects += cblProjects.Items[i].Value + ",";
					}
				}
				if (projects.Length > 0)
				{
					//
					// Removing the comma at the end of the string;
					//
					projects = projects.Remove( projects.Length -1 , 1);
				}
				return projects;
			}
		}

		/// <summary>
		/// Must be set before this control's Load to take effect, because the projects are queried
		/// only on first load.
		/// </summary>
		public string RightName
		{
			get
			{
				return _RightName;
			}
			set
			{
				_RightName = value;
			}
		}

		public int ProjectCount
		{
			get
			{
				return cblProjects.Items.Count;
			}
		}

		private string _RightName = null;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				SqlConnection cn = Utility.GetSqlConnection();
				SqlCommand cmd = cn.CreateCommand();
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "sp_tmGetProjectsForUser";
				cmd.Parameters.Add("@UserId",CurrentUser.UserId);
				// With no right name, the parameter is left out of the call.
				if( _RightName != null )
				{
					cmd.Parameters.Add("@rightName",_RightName);
				}
				SqlDataAdapter da = new SqlDataAdapter( cmd );
				DataTable dt = new DataTable();
				da.Fill( dt );
				cblProjects.DataSource = dt;
				cblProjects.DataValueField = "IdProject";
				cblProjects.DataTextField = "Name";
				cblProjects.DataBind();

				for ( int i = 0 ; i < cblProjects.Items.Count; i++ )
				{
					// Ticks the project held in ProjectTrackingState.ProjectId, matched by its
					// text form.
					if( cblProjects.Items[ i ].Value == BraroRia.ProjectTrackingState.ProjectId.ToString() )
					{
						cblProjects.Items[ i ].Selected = true ;
					}
				}

				// More than 15 projects give 4 columns, 11 to 15 give 3, 6 to 10 give 2, and up to
				// 5 give 1; 12 projects, for example, use 3 columns.
				if (cblProjects.Items.Count > 15)
				{
					cblProjects.RepeatColumns = 4 ;
					return ;
				}
				if (cblProjects.Items.Count > 10)
				{
					cblProjects.RepeatColumns = 3 ;
					return ;
				}
				if (cblProjects.Items.Count > 5)
				{
					cblProjects.RepeatColumns = 2 ;
					return ;
				}
				cblProjects.RepeatColumns = 1 ;
			}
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
