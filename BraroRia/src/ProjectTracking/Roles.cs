/*
 * Role values run from 0 to 7, and GlobalRole continues from 8 to 12, so the two sets never share
 * a number.
 */
namespace BraroRia.ProjectTracking
{
	public enum Role
	{
		Administrator,
		Developer,
		TaskCreator,
		ProjectManager,
		BussinesManager,
		TaskAssignability,
		Tester,
		TaskReport		
	}
	public enum GlobalRole
	{
		UserManipulation = (int) Role.TaskReport + 1,
		ProjectManipulation = UserManipulation + 1,
		RolesManipulation = ProjectManipulation + 1,
		RightsManipulation = RolesManipulation + 1,
		/// <summary>
		/// Aliases: each equals the matching value above.
		/// </summary>
		UserManagement = UserManipulation,
		Project = ProjectManipulation,
		RolesManager = RolesManipulation,
		RightManagement = RightsManipulation,
		Administrator = RightsManipulation + 1
	}
}
