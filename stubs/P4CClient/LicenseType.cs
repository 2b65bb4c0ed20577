// Stand-in for P4CClient.Core.LicenseType, the licence type enum of the P4C client library, which
// UI/Subscription/Create.aspx.cs (part 004) names in its licence check. The values are those the
// licence property LicenseType holds and the other pages test (0 and 1; the wizard calls them Trial
// and Per Server; 2, Per Seat, is not named by the code).
namespace P4CClient.Core
{
	public enum LicenseType
	{
		eP4CEnterprise = 0,
		eP4CStandard = 1
	}
}
