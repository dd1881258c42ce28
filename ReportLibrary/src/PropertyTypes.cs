namespace Grid
{
	/// <summary>
	/// Properties of the metering dictionary that the actual-meterings report reads. This product's
	/// dictionary (PropertyType) has no such property, so the id is negative: no object has it and the
	/// report shows its default.
	/// </summary>
	public static class PropertyTypes
	{
		public const PropertyType ExternalSerialNumberGuid = (PropertyType)(-2);
	}
}
