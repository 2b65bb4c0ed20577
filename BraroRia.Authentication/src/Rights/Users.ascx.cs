/*
 * Shows the rights in a DataGrid and lets one row at a time have its description edited. The
 * rights are kept per session in a data set reached through dsRights1, and OnDataBinding fills it
 * from sp_atRightSelect through daRights before binding the grid. Edit and cancel only change
 * EditItemIndex. Update writes one description through sp_atRightUpdate by IdRight and then
 * rebinds.
 */
namespace BraroRia.Authentication.Rights {
    using System;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using BraroRia.ProjectTracking;
    
    
    /// <summary>
    ///Summary description for Users.
    ///</summary>
    public class Users : UserControl {
        
        protected System.Web.UI.WebControls.Button btnAdd;
        
        protected System.Web.UI.WebControls.Label lblError;
        
        protected System.Data.SqlClient.SqlConnection sqlConnection1;
        
        protected BraroRia.Authentication.ds.dsRights _dsRights1;
        
        protected System.Data.SqlClient.SqlDataAdapter daRights;
        
        protected System.Data.SqlClient.SqlCommand sqlCommand1;
        
        protected System.Data.SqlClient.SqlCommand sqlCommand2;
        
        protected System.Web.UI.WebControls.DataGrid dgRights;
        
        protected System.Web.UI.WebControls.Button btnBack;

        protected BraroRia.Authentication.ds.dsRights dsRights1
        {
            get
            {
                // The first access in a session stores this instance's _dsRights1, and later
                // requests in the same session get that stored object back rather than their own
                // _dsRights1.
                if ((Session["Roles.ascx.dsRights1"] == null))
                {
                    Session["Roles.ascx.dsRights1"] = _dsRights1;
                    // A postback whose session holds no rights (a new session) reads them again.
                    if (IsPostBack)
                        daRights.Fill(_dsRights1);
                }
                return ((BraroRia.Authentication.ds.dsRights)(Session["Roles.ascx.dsRights1"]));
            }
        }
        
        private void Page_Load(object sender, System.EventArgs e) {
            if (!IsPostBack) {
                this.DataBind();

            }
            lblError.Visible = false;
        }
        
			
        protected override void OnDataBinding(EventArgs e)
        {

            // Filling the session data set before binding is what the update handler relies on to
            // look up IdRight by row index.
            daRights.Fill(dsRights1);
            dgRights.DataBind();
            
        }


        override protected void OnInit(EventArgs e) {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>///nbsp;Required method for Designer support - do not modify/npsp;///nbsp;the contents of this method with the code editor.///nbsp;/// </summary>
        private void InitializeComponent() {    
            this._dsRights1 = new BraroRia.Authentication.ds.dsRights();
            AppSettingsReader settings = new AppSettingsReader();
            this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
            this.daRights = new System.Data.SqlClient.SqlDataAdapter();
            this.sqlCommand1 = new System.Data.SqlClient.SqlCommand();
            this.sqlCommand2 = new System.Data.SqlClient.SqlCommand();
            ((System.ComponentModel.ISupportInitialize)(this._dsRights1)).BeginInit();
            this.dgRights.CancelCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgRights_CancelCommand);
            this.dgRights.EditCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgRights_EditCommand);
            this.dgRights.UpdateCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgRights_UpdateCommand);
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            this._dsRights1.DataSetName = "dsRights";
            this._dsRights1.Locale = new System.Globalization.CultureInfo("en-US");
            sqlConnection1.ConnectionString = (string)settings.GetValue("ConnectionString",typeof(System.String));
            this.daRights.SelectCommand = this.sqlCommand1;
            this.daRights.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
                                                                                               new System.Data.Common.DataTableMapping("Table", "atRight", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("IdRight", "IdRight"),
                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("Name", "Name"),
                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("Description", "Description")})});
            this.daRights.UpdateCommand = this.sqlCommand2;
            this.sqlCommand1.CommandText = "[sp_atRightSelect]";
            this.sqlCommand1.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlCommand1.Connection = this.sqlConnection1;
            this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((byte)(0)), ((byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlCommand2.CommandText = "[sp_atRightUpdate]";
            this.sqlCommand2.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlCommand2.Connection = this.sqlConnection1;
            this.sqlCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((byte)(0)), ((byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdRight", System.Data.SqlDbType.Int, 4));
            this.sqlCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Description", System.Data.SqlDbType.NVarChar, 50));
            this.Load += new System.EventHandler(this.Page_Load);
            ((System.ComponentModel.ISupportInitialize)(this._dsRights1)).EndInit();

        }


        private void btnBack_Click(object sender, System.EventArgs e)
        {
            Utility.NavigateBack();
        }

        #region DataGrid events
        private void dgRights_EditCommand(object source, DataGridCommandEventArgs e)
        {
            // Binds only the grid and does not call daRights, so entering edit mode reads nothing
            // from the database.
            dgRights.EditItemIndex = e.Item.ItemIndex;
            dgRights.DataBind();
        }
   
        private void dgRights_UpdateCommand(object source, DataGridCommandEventArgs e)
        {
            TextBox txtDescription;

            txtDescription = (TextBox)e.Item.Cells[0].FindControl("txtDescription");
   
            try
            {
                daRights.UpdateCommand.Connection.Open();
                // The grid row index is used as the atRight row index, so the grid must list rows
                // in the data set's order. Example: Update on the third row gives ItemIndex 2 and
                // sends atRight[2].IdRight.
                daRights.UpdateCommand.Parameters["@IdRight"].Value = dsRights1.atRight[e.Item.ItemIndex].IdRight;
                daRights.UpdateCommand.Parameters["@Description"].Value = txtDescription.Text;

                daRights.UpdateCommand.ExecuteNonQuery();

                // Edit mode ends only when the write succeeded; there is no catch here, so a
                // failing update propagates its exception after the finally block closes the
                // connection.
                dgRights.EditItemIndex = -1;
           
            }
            finally
            {
                daRights.UpdateCommand.Connection.Close();
            }

            // Control.DataBind calls OnDataBinding, so the rights are read again and the grid
            // shows the saved description.
            this.DataBind();

        }

        private void dgRights_CancelCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
        {
            dgRights.EditItemIndex = -1;
            
            this.DataBind();
        }
        #endregion
    }
}
