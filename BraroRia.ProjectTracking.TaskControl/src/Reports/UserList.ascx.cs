using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using BraroRia.ProjectTracking.Common;

namespace BraroRia.ProjectTracking.TaskControl.Reports
{
	/// <summary>
	///		Summary description for UserList.
	/// </summary>
	public class UserList : UserControlBase
	{
		protected System.Web.UI.WebControls.CheckBoxList chklUsers;
		protected System.Web.UI.WebControls.Label lblUsers;
				
		/// <summary>
		/// Method used to return all the selected users from current control.
		/// </summary>
		public int[] GetSelectedUsers()
		{
			// Returns an empty array when nothing is checked. Item values must parse as int, as
			// the bound UserId values do.
			ArrayList lstSelected = new ArrayList();
			
			foreach(ListItem li in chklUsers.Items)
			{
				if(li.Selected)
					lstSelected.Add(int.Parse(li.Value));
			}			

			return (int[])lstSelected.ToArray(typeof(int));
		}

		/// <summary>
		/// Adds to the current selection and never clears other items. No match leaves the list
		/// unchanged.
		/// </summary>
		public void SelectUser(int UserId)
		{
			foreach(ListItem li in chklUsers.Items)
			{
				if(li.Value == UserId.ToString())
					li.Selected = true;
			}
		}

		/// <summary>
		/// Compares display text exactly, case included, and checks every item whose text matches.
		/// </summary>
		public void SelectUser(string Username)
		{
			foreach(ListItem li in chklUsers.Items)
			{
				if(li.Text == Username)
					li.Selected = true;
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{				
			// The client script runs on every click inside the list.
			chklUsers.Attributes.Add("onclick", "OnVerifyAllUsers()");
		}		

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{			
			this.chklUsers.DataBinding += new System.EventHandler(this.chklUsers_DataBinding);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Only sets the source here. The items appear when the container calls DataBind.
		/// </summary>
		private void chklUsers_DataBinding(object sender, EventArgs e)
		{
			SqlConnection sqlConnection1 = Utility.GetSqlConnection();
			SqlCommand sqlSelectCommand1 ;
			SqlDataAdapter sqlDataAdapter1;
			sqlSelectCommand1 = sqlConnection1.CreateCommand();
			sqlSelectCommand1.CommandType = CommandType.StoredProcedure;
			sqlSelectCommand1.CommandText = "sp_tmGetUsersProjectsUser";
			sqlSelectCommand1.Parameters.Add("@UserId", BraroRia.ProjectTrackingState.User.UserId);

			sqlDataAdapter1 = new SqlDataAdapter(sqlSelectCommand1);
			DataTable dt = new DataTable();
			sqlDataAdapter1.Fill(dt);
			this.chklUsers.DataSource = dt;
			this.chklUsers.DataValueField = "UserId";
			this.chklUsers.DataTextField = "UserName";
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit( e );
		}
	}
}
