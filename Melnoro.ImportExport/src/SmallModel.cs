/*
 * Holds a graph of objects, each with a definition id, typed properties and links to other
 * objects, in a form that protobuf-net can serialize. Links are written by reference, so a target
 * that several links share comes back as one instance. Each SmallProperty keeps its value in one
 * of many nullable slots. SetValue clears every slot and then fills the one that matches the
 * value's runtime type. GetRawValue reads the first filled slot in a fixed order, and GetValue
 * converts that value to the type the caller asks for.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using Grid;
using ProtoBuf;

namespace Melnoro.ImportExport
{
	[ProtoContract]
	public class SmallLink
	{
		[ProtoMember(1)]
		public Relation Type;

		/// <summary>
		/// AsReference makes protobuf-net track object identity, so links to the same SmallObject
		/// deserialize to one shared instance rather than copies.
		/// </summary>
		[ProtoMember(2, AsReference = true)]
		public SmallObject To;

		[ProtoMember(3)]
		public double K;

		public override string ToString()
		{
			return string.Format("{0} to {1}", Type, To.DefinitionId);
		}
	}

	[ProtoContract]
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	public class SmallObject
	{
		[ProtoMember(1)]
		public int DefinitionId { get; set; }

		[ProtoMember(2)]
		public List<SmallLink> Links { get; set; }

		[ProtoMember(3)]
		public List<SmallProperty> Properties { get; set; }

		[ProtoMember(4)]
		public List<SmallLink> TemplateLinks { get; set; }

		/// <summary>
		/// Has no ProtoMember attribute, so protobuf serialization leaves it out.
		/// </summary>
		public string TemplateCsv { get; set; }

		public SmallProperty this[PropertyType type]
		{
			// Returns the first property of the given type; null when Properties is null or
			// nothing matches, and later duplicates are never seen.
			get { return Properties == null ? null : Properties.FirstOrDefault(p => p.Type == type); }
		}

		public T Get<T>(PropertyType type, T defaultValue)
		{
			var property = this[type];
			// Both a missing property and a property with every slot empty give defaultValue.
			return property == null ? defaultValue : property.GetValue(defaultValue);
		}

		// Properties of CP2 task objects carry the OPC server's property ids.
		public SmallProperty this[OPCBase.PropertyType type]
		{
			// The cast through int reads the local property whose TypeId equals the numeric value
			// of the OPC id, e.g. OPC id 5 finds TypeId 5.
			get { return this[(PropertyType)(int)type]; }
		}

		public T Get<T>(OPCBase.PropertyType type, T defaultValue)
		{
			return Get((PropertyType)(int)type, defaultValue);
		}

		/// <summary>
		/// Moves every link whose target is one of the given objects from Links to TemplateLinks,
		/// keeping their order; targets are matched by reference, not by DefinitionId.
		/// </summary>
		public void RemoveChildLinksToTemplate(IEnumerable<SmallObject> objects)
		{
			if (objects.IsNullOrEmpty() || Links.IsNullOrEmpty())
			{
				return;
			}

			var links = new List<SmallLink>();
			foreach (var link in Links)
			{
				foreach (var obj in objects)
				{
					if (link.To == obj)
					{
						links.Add(link);
					}
				}
			}

			// Removal is a separate pass because changing Links while enumerating it in the loop
			// above would throw InvalidOperationException.
			foreach (var link in links)
			{
				Links.Remove(link);
			}

			// TemplateLinks is created lazily and stays null when the method returns early.
			if (TemplateLinks == null)
			{
				TemplateLinks = new List<SmallLink>();
			}

			TemplateLinks.AddRange(links);
		}

		public override string ToString()
		{
			return string.Format("DefId = {0}", DefinitionId);
		}

		private string DebuggerDisplay
		{
			get
			{
				// Shows the ImportName property when present, e.g. "DefId=12: Pump", and otherwise
				// only "DefId=12".
				var property = this[PropertyType.ImportName];
				return string.Format("DefId={0}{1}", DefinitionId, property == null ? string.Empty : ": " + property.StringValue);
			}
		}
	}

	public static class SmallObjectExtentions
	{
		public static SmallProperty GetProperty(this SmallObject @object, int childDefinitionId, PropertyType type)
		{
			// Expects Links to be non-null; returns null when no link targets an object with
			// childDefinitionId.
			var link = @object.Links.FirstOrDefault(l => l.To.DefinitionId == childDefinitionId);
			return link == null ? null : link.To[type];
		}

		public static SmallObject GetController(this SmallObject @object)
		{
			// An object whose id is at or below the Controller template id is swapped for the
			// target of its first link, or for null if it has no links. This is a single step, not
			// a walk up the chain; other objects come back unchanged.
			if (@object != null && @object.DefinitionId <= (int)ImportTemplateId.Controller)
			{
				@object = @object.Links != null && @object.Links.Any() ? @object.Links.First().To : null;
			}
			return @object;
		}
	}

	[ProtoContract]
	[DataContract]
	public class SmallProperty
	{
		/// <summary>
		/// TypeId is the serialized form; Type is an unserialized enum view over the same number.
		/// </summary>
		[ProtoMember(1)]
		[DataMember]
		public int TypeId { get; set; }

		public PropertyType Type
		{
			get { return (PropertyType)TypeId; }
			set { TypeId = (int)value; }
		}

		[ProtoMember(2)]
		[DataMember]
		public string StringValue { get; set; }

		[ProtoMember(3)]
		[DataMember]
		public int? IntValue { get; set; }

		[ProtoMember(4)]
		[DataMember]
		public uint? UIntValue { get; set; }

		[ProtoMember(5)]
		[DataMember]
		public byte? ByteValue { get; set; }

		[ProtoMember(6)]
		[DataMember]
		public sbyte? SByteValue { get; set; }

		[ProtoMember(7)]
		[DataMember]
		public char? CharValue { get; set; }

		[ProtoMember(8)]
		[DataMember]
		public short? ShortValue { get; set; }

		[ProtoMember(9)]
		[DataMember]
		public ushort? UShortValue { get; set; }

		[ProtoMember(10)]
		[DataMember]
		public long? LongValue { get; set; }

		[ProtoMember(11)]
		[DataMember]
		public ulong? ULongValue { get; set; }

		[ProtoMember(12)]
		[DataMember]
		public bool? BoolValue { get; set; }

		[ProtoMember(13)]
		[DataMember]
		public float? FloatValue { get; set; }

		[ProtoMember(14)]
		[DataMember]
		public double? DoubleValue { get; set; }

		[ProtoMember(15)]
		[DataMember]
		public DateTime? DateTimeValue { get; set; }

		[ProtoMember(16)]
		[DataMember]
		public byte[] ByteArrayValue { get; set; }

		/// <summary>
		/// The order of the checks sets precedence: if several slots were filled, e.g. by
		/// deserialized data, a string wins over an int. With every slot empty the result is
		/// ByteArrayValue, which may be null.
		/// </summary>
		public object GetRawValue()
		{
			object value = null;
			if (StringValue != null)
			{
				value = StringValue;
			}
			else if (IntValue.HasValue)
			{
				value = IntValue.Value;
			}
			else if (UIntValue.HasValue)
			{
				value = UIntValue.Value;
			}
			else if (ByteValue.HasValue)
			{
				value = ByteValue.Value;
			}
			else if (SByteValue.HasValue)
			{
				value = SByteValue.Value;
			}
			else if (CharValue.HasValue)
			{
				value = CharValue.Value;
			}
			else if (ShortValue.HasValue)
			{
				value = ShortValue.Value;
			}
			else if (UShortValue.HasValue)
			{
				value = UShortValue.Value;
			}
			else if (LongValue.HasValue)
			{
				value = LongValue.Value;
			}
			else if (ULongValue.HasValue)
			{
				value = ULongValue.Value;
			}
			else if (BoolValue.HasValue)
			{
				value = BoolValue.Value;
			}
			else if (FloatValue.HasValue)
			{
				value = FloatValue.Value;
			}
			else if (DoubleValue.HasValue)
			{
				value = DoubleValue.Value;
			}
			else if (DateTimeValue.HasValue)
			{
				value = DateTimeValue.Value;
			}
			else
			{
				value = ByteArrayValue;
			}

			return value;
		}

		public T GetValue<T>(T defaultValue = default(T))
		{
			var value = GetRawValue();
			if (value == null)
			{
				return defaultValue;
			}

			var enumType = typeof(T);
			if (enumType.IsEnum)
			{
				// Enums go through Int64, so a stored int 3 becomes the enum member with value 3,
				// and a stored string must hold a number.
				return (T)Enum.ToObject(enumType, Convert.ToInt64(value));
			}

			// Convert.ChangeType widens or parses as needed, e.g. IntValue 5 read as double gives
			// 5.0, and it throws for incompatible values.
			return (T)Convert.ChangeType(value, typeof(T));
		}

		public void SetValue(object value)
		{
			// Clearing first keeps at most one slot filled; a null argument leaves the property
			// empty, so GetValue then returns its default.
			ClearValue();
			if (value == null)
			{
				return;
			}

			// Checks match exact runtime types, so unlisted types such as decimal or a boxed enum
			// throw ArgumentException after the property has already been cleared.
			if (value is string)
			{
				StringValue = (string)value;
			}
			else if (value is int)
			{
				IntValue = (int)value;
			}
			else if (value is uint)
			{
				UIntValue = (uint)value;
			}
			else if (value is byte)
			{
				ByteValue = (byte)value;
			}
			else if (value is sbyte)
			{
				SByteValue = (sbyte)value;
			}
			else if (value is char)
			{
				CharValue = (char)value;
			}
			else if (value is short)
			{
				ShortValue = (short)value;
			}
			else if (value is ushort)
			{
				UShortValue = (ushort)value;
			}
			else if (value is long)
			{
				LongValue = (long)value;
			}
			else if (value is ulong)
			{
				ULongValue = (ulong)value;
			}
			else if (value is bool)
			{
				BoolValue = (bool)value;
			}
			else if (value is float)
			{
				FloatValue = (float)value;
			}
			else if (value is double)
			{
				DoubleValue = (double)value;
			}
			else if (value is DateTime)
			{
				DateTimeValue = (DateTime)value;
			}
			else if (value is byte[])
			{
				// Copies the array, so later changes to the caller's array do not alter the stored
				// value.
				ByteArrayValue = ((byte[])value).ToArray();
			}
			else
			{
				throw new ArgumentException(string.Format("Неподдерживаемый тип значения {0}", value));
			}
		}

		public override string ToString()
		{
			// An empty property prints as its type followed by " = " with nothing after it.
			return string.Format("{0} = {1}", Type, GetRawValue() ?? string.Empty);
		}

		private void ClearValue()
		{
			StringValue = null;
			IntValue = null;
			UIntValue = null;
			ByteValue = null;
			SByteValue = null;
			CharValue = null;
			ShortValue = null;
			UShortValue = null;
			LongValue = null;
			ULongValue = null;
			BoolValue = null;
			FloatValue = null;
			DoubleValue = null;
			DateTimeValue = null;
			ByteArrayValue = null;
		}
	}
}
