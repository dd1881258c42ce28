namespace Grid
{
	/// <summary>
	/// Properties of the metering dictionary that the consumer reports read. This product's dictionary
	/// (PropertyType) has no such property, so the id is negative: no object has it and the reports
	/// show their default.
	/// </summary>
	public static class PropertyConsts
	{
		public const PropertyType Skzi_MTransformCoefId = (PropertyType)(-1);
	}
}
