/*
 * Holds a property definition, its value and the import action. Both definition and value are
 * rejected when null; Value and Action stay changeable inside the assembly.
 */
using System;
using OPCBase;

namespace Melnoro.Import.OPC.Model
{
	public class OpcProperty
	{
		public OpcProperty(IPropertyDefinition definition, object value, ImportAction action)
		{
			if (definition == null)
				throw new ArgumentNullException("definition");
			if (value == null)
				throw new ArgumentNullException("value");

			Definition = definition;
			Value = value;
			Action = action;
		}

		public IPropertyDefinition Definition { get; private set; }
		public object Value { get; internal set; }
		public ImportAction Action { get; internal set; }

		public override string ToString()
		{
			return string.Format("{0} = {1}, {2}", Definition.Name, Value, Action);
		}
	}
}
