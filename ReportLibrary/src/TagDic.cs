namespace Grid
{
	/// <summary>
	/// Tags of the metering dictionary that the metering reports filter on. This product's dictionary
	/// (TagID) has no such tags, so the ids are negative: no object carries them.
	/// </summary>
	public static class TagDic
	{
		public const TagID Group_FM = (TagID)(-1);
		public const TagID Group_Virtual = (TagID)(-2);
		public const TagID Meter_Abstract = (TagID)(-3);
		public const TagID Consumption = (TagID)(-4);
	}
}
