/*
 * Builds the XML fragments an OPC import consumes: object elements whose name and number come from
 * a hardware definition looked up in the dictionary, and property elements stamped with the
 * current local time and fixed quality and season attributes. Derived converters keep the
 * dictionary passed to the constructor, call AddObject to append a child object to a parent
 * element, then call AddProperty to attach values to the returned element. The nested enums list
 * serial channel settings in ascending order, so their zero-based ordinals follow that order.
 */
using System;
using System.Xml.Linq;

using Grid;

using OPCBase;

using Melnoro.ImportExport;

using IDictionary = Grid.IDictionary;
using IObjectDefinition = OPCBase.IObjectDefinition;
using ObjectType = OPCBase.ObjectType;
using PropertyType = OPCBase.PropertyType;

namespace Melnoro.Import.OPC.Model.Converters
{
	internal abstract class ConverterXMLBase
	{
		protected const int SeasonXMLAttribute = 1;

		protected const int QualityXMLAttribute = 192;

		protected const string PropertyElementName = "Property";

		protected const string ObjectElementName = "Object";

		protected const string NotFoundedOpcDefinitionMsg = "Не найден требуемый тип объекта в справочнике OPC: {0} - {1}";

		protected readonly IDictionary ce;

		/// <summary>
		/// A null dictionary is rejected here because CreateObject dereferences it on every call.
		/// </summary>
		protected ConverterXMLBase(IDictionary dictionary) {
			if (dictionary == null)
				throw new ArgumentNullException("dictionary");

			ce = dictionary;
		}

		protected XElement CreateObject(int userId, short lastNumber = -1) {
			ObjectType objectType = ObjectType.Hardware;
			IObjectDefinition objectByType = ce.PluginsDictionary.GetObjectByType(objectType, userId);
			if (objectByType == null)
				throw new InvalidOperationException(string.Format("Не найден требуемый тип объекта в справочнике OPC: {0} - {1}", objectType, userId));

			// The number defaults to the definition's minimum, and lastNumber is kept only when it
			// is strictly above MinNum and no more than MaxNum. Example: with MinNum 1 and MaxNum
			// 8, lastNumber 3 gives 3, while the default -1 or a value of 9 gives 1.
			short num = (short)objectByType.MinNum;
			if (lastNumber > objectByType.MinNum && lastNumber <= objectByType.MaxNum)
				num = lastNumber;

			string head;
			// A definition that allows a single number, with MinNum equal to MaxNum, uses the bare
			// print name. Otherwise the number is appended with at least two digits, so print name
			// "Dev" with number 3 gives "Dev_03".
			if (objectByType.MaxNum == objectByType.MinNum)
				head = objectByType.PrintName;
			else
				head = $"{objectByType.PrintName}_{num:D2}";

			var rootElement = new XElement("Object");
			var itemElement = new XAttribute("Name", head);
			var attribute2 = new XAttribute("DicUserID", userId);
			var attribute3 = new XAttribute("DicParentID", (int)objectType);
			var attribute4 = new XAttribute("Description", head);
			var attribute5 = new XAttribute("Number", num);
			rootElement.Add(attribute2);
			rootElement.Add(attribute3);
			rootElement.Add(itemElement);
			rootElement.Add(attribute4);
			rootElement.Add(attribute5);
			return rootElement;
		}

		/// <summary>
		/// A null parent returns null without building anything. Otherwise the new element is
		/// appended to the parent and also returned, so the caller can add properties to it.
		/// CreateObject throws instead of returning null when the definition is missing.
		/// </summary>
		protected XElement AddObject(XElement xElement, int userId, short lastNumber = -1) {
			if (xElement == null)
				return null;

			XElement xElement2 = CreateObject(userId, lastNumber);
			if (xElement2 != null)
				xElement.Add(xElement2);

			return xElement2;
		}

		protected void AddProperty(XElement xElement, PropertyType propertyType, SmallProperty property) {
			if (xElement == null || property == null)
				return;

			// This overload unwraps the raw value and passes it to the object overload. A null
			// property adds nothing at all, whereas a null value there still adds an element.
			AddProperty(xElement, propertyType, property.GetRawValue());
		}

		protected void AddProperty(XElement xElement, PropertyType propertyType, object propertyValue) {
			if (xElement == null)
				return;

			var xElement2 = new XElement("Property");
			var attribute = new XAttribute("DicID", (int)propertyType);
			var attribute2 = new XAttribute("TimeStamp", TimestampToString(DateTime.Now));
			var itemElement = new XAttribute("Quality", 192);
			var attribute4 = new XAttribute("Season", 1);
			xElement2.Add(attribute);
			xElement2.Add(attribute2);
			xElement2.Add(itemElement);
			xElement2.Add(attribute4);
			xElement.Add(xElement2);
			// XAttribute rejects null values, so Value is added only when a value exists. A null
			// value still leaves a Property element that carries the identifier, timestamp,
			// quality and season.
			if (propertyValue != null) {
				var attribute5 = new XAttribute("Value", propertyValue);
				xElement2.Add(attribute5);
			}
		}

		protected string TimestampToString(DateTime dateTime) {
			// The separators are quoted so they stay literal whatever the culture's time separator
			// is. The hour is 24-hour and not zero-padded, so 9 prints as one digit while minutes
			// and seconds always take two.
			return dateTime.ToString("dd'.'MM'.'yyyy H':'mm':'ss");
		}

		protected enum CH_DataBits
		{
			Bit5, Bit6, Bit7, Bit8,
		}

		protected enum CH_Parity
		{
			None, Even, Odd,
		}

		protected enum CH_StopBits
		{
			Stop1, Stop15, Stop2,
		}

		protected enum CH_TransmissionSpeed
		{
			Speed110, Speed300, Speed600, Speed1200, Speed2400, Speed4800, Speed9600, Speed19200, Speed38400, Speed57600, Speed115200,
		}

	}
}
