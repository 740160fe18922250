/*
 * Three page actions with implicit values 0, 1 and 2, in order.
 */
namespace AlmeZo.TMCM.Utilities.WebUtilities
{
	public enum LicenseManagementPageAction
	{
		Query,
		Save,
		Deploy
	}
}
