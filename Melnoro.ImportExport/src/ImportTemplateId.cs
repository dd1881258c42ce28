namespace Melnoro.ImportExport
{
	/// <summary>
	/// Definition ids of the template objects that wrap an exported tree: the dictionary entry -1 is the
	/// controller wrapper that TreeConverter.Convert puts around the tree when a dictionary is given.
	/// </summary>
	public enum ImportTemplateId
	{
		Controller = -1
	}
}
