namespace AlmeZo.TMCM.Utilities.WebUtilities
{
	public enum ResourcePermission
	{
		execute = 1,
		configure = 2,
		view = 4,
		write = 8,
		read = 16,
		/// <summary>
		/// all is 255, with every bit set; count is 5, the number of single permission bits above.
		/// </summary>
		all = 255,
		count = 5,
		// The names 045 (ACLProvider) tests, one for each of the five single bits, in its order.
		Generate = execute, Edit = configure, View = view, Enable = write, Delete = read,
		// The name 064 (WidgetSettingReplicator) reads with.
		READ = read
	}
}
