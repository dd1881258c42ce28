/*
 * Pairs an integer ASDU type code with a display name; both are set once by the constructor.
 */
namespace Melnoro.Model.Iec870
{
	public struct ASDUTypeInfo
	{
		public int Type { get; }
		public string Name { get; }

		public ASDUTypeInfo(int type, string name)
		{
			Type = type;
			Name = name;
		}
	}
}
