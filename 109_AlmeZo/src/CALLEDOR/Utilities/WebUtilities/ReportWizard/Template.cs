namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
	#region Shared definition
	/// <summary>
	/// Unknown is pinned to 99 so new content kinds can be added after GroupPieChart without
	/// shifting it.
	/// </summary>
	public enum ContentType
	{
		StaticText,
		LineChart,
		BarChart,
		PieChart,
		DynamicTable,
		GridTable,
		GroupPieChart,
		// the world-map top-N unit that 117's data collector names
		TopN,
		Unknown = 99
	}

	public enum FieldType {
	    Data,
	    Series,
	    Category,
	    Unknown
	}

    public enum ABCpdfEngineType
    {
        MSHtml = 1,
        Gecko
    }

	#endregion
}
