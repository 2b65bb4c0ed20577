using System;
using System.Configuration;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using BraroRia.ProjectTracking;
 
namespace BraroRia.Authentication.Project
{
    /// <summary>
    /// Lists all projects; each name links to Update.aspx for that project.
    /// </summary>
    public class ProjectList : BraroRia.Authentication.Common.PageBase
    {
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.DataGrid dgProjects;
        protected System.Web.UI.WebControls.Button btnBack;
        protected System.Data.SqlClient.SqlConnection sqlConnection1;
    
        protected Templates.Header Header1;

        private void Page_Load(object sender, System.EventArgs e)
        {
            if (!CurrentUser.HasRole(GlobalRole.Project))
            {
                Response.Redirect("../Common/NotAllowed.aspx");
                return;
            }

            // The grid keeps its rows in view state, so the list is loaded on the first request
            // only.
            if (!IsPostBack)
            {
                try
                {
                    sqlConnection1.Open();

                    SqlCommand cmdSelect = new SqlCommand();
                    cmdSelect.Connection = sqlConnection1;
                    cmdSelect.CommandType = CommandType.StoredProcedure;
                    // Without @IdProject the procedure returns every project.
                    cmdSelect.CommandText = "sp_ctProjectSelect";

                    SqlDataAdapter daProjects = new SqlDataAdapter(cmdSelect);
                    DataTable dtProjects = new DataTable();
                    daProjects.Fill(dtProjects);

                    dgProjects.DataSource = dtProjects;
                    dgProjects.DataBind();
                }
                catch (Exception ex)
                {
                    lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
                    lblError.Visible = true;
                }
                finally
                {
                    sqlConnection1.Close();
                }

                Header1.SetCaption("Project List");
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            AppSettingsReader settings = new AppSettingsReader();
            sqlConnection1 = new System.Data.SqlClient.SqlConnection();
            sqlConnection1.ConnectionString = (string)settings.GetValue("ConnectionString",typeof(System.String));

            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        #region Callback functions

        private void btnBack_Click(object sender, EventArgs e)
        {
            NavigateBack();
        }
        #endregion

    }
}
