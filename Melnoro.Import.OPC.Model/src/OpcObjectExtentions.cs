/*
 * Turns an OpcObject tree into an OPCBase object tree. CreateOpcObject walks the tree recursively,
 * giving each node a number and name and building its property list. Numbers are kept unique among
 * siblings of one definition through a used-numbers list shared by those siblings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OPCBase;
using Melnoro.Import.OPC.Model.Properties;

namespace Melnoro.Import.OPC.Model
{
	public static class OpcObjectExtentions
	{
		public static IObject ToOpcObjects(this OpcObject smallObject, IDictionary dictionary)
		{
			var numList = new List<short>();
			return CreateOpcObject(smallObject, dictionary, numList);
		}

		/// <summary>
		/// An object that already has a number keeps it and its raw Name. Otherwise OBJECT_NUMBER
		/// is tried first and discarded if it is out of range or taken by a sibling.
		/// </summary>
		public static void GenerateNameAndNumber(this OpcObject obj, out short number, out string name, List<short> usedNums)
		{
			if (obj.Number != -1)
			{
				number = obj.Number;
				name = obj.Name;
				return;
			}

			number = obj.Get<short>(PropertyType.OBJECT_NUMBER, -1);
			if (number < obj.Definition.MinNum || number > obj.Definition.MaxNum || !IsFreeNumber(obj, number))
				number = -1;

			if (number != -1)
			{
				// если номер уже занят, пытаемся сменить его на следующий свободный из диапазона
				for (int i = obj.Definition.MinNum; i <= obj.Definition.MaxNum; i++)
				{
					// Scans the whole range, starting at the requested number and wrapping around.
					// For example, with MinNum 1, MaxNum 4 and number 3, it tries 3, 4, 1, 2.
					var curNumber = i - obj.Definition.MinNum + number;
					if (curNumber > obj.Definition.MaxNum)
						curNumber = curNumber - (obj.Definition.MaxNum - obj.Definition.MinNum + 1);

					if (obj.Parent != null && !IsFreeNumber(obj, (short) curNumber))
						continue;

					if (!usedNums.Contains((short) curNumber))
					{
						number = (short) curNumber;
						break;
					}
				}
			}
			else
			{
				// With no usable requested number, the first free number from MinNum upward is
				// taken, and -1 is left if none is free.
				for (short i = (short) obj.Definition.MinNum; i <= obj.Definition.MaxNum; i++)
				{
					if (obj.Parent != null && !IsFreeNumber(obj, i))
						continue;

					if (!usedNums.Contains(i))
					{
						number = i;
						break;
					}
				}
			}

			if (number < 0)
				throw new InvalidOperationException(string.Format(Resources.NoMoreFreeObjectsNumberForType, obj.ItemId, obj.Definition.Name));

			// Name acts as a format template, so "Pump{0}" with number 3 becomes "Pump3".
			name = string.Format(obj.Name, number);
		}

		/// <summary>
		/// A root is always free; otherwise a number is free when no other sibling of the same
		/// definition ID holds it and no sibling's name equals the formatted name.
		/// </summary>
		private static bool IsFreeNumber(OpcObject obj, short number)
		{
			if (obj.Parent == null)
				return true;

			var name = string.Format(obj.Name, number);

			// если есть "брат" с таким же номером
			var b1 = obj.Parent.Children.Where(c => c != obj).Any(c => c.Definition.ID == obj.Definition.ID && c.Number == number);
			// если есть "брат" с таким же именем
			var b2 = obj.Parent.Children.Where(c => c != obj).All(c => c.Name != name);

			return !b1 && b2;
		}

		private static IObject CreateOpcObject(OpcObject smallObject, IDictionary dictionary, List<short> numList, IObject parent = null)
		{
			short number;
			string name;
			GenerateNameAndNumber(smallObject, out number, out name, numList);
			// Recorded so that later siblings sharing this list skip the number.
			numList.Add(number);

			var obj = new OPCBase.Object(-1, number, name, string.Empty, null, new List<IProperty>(), smallObject.Definition, parent);
			CreateOpcProperties(obj, smallObject, dictionary);

			// Словарь для ключа 'тип объекта' хранит список уже занятых номеров в пределах одного родителя.
			var dict = new Dictionary<IObjectDefinition, List<short>>();
			foreach (var child in smallObject.Children)
			{
				// Each child definition gets its own used-numbers list within this parent, so
				// numbering restarts per type and per parent.
				if (!dict.TryGetValue(child.Definition, out numList))
					dict[child.Definition] = numList = new List<short>();

				if (child == null)
					continue;

				CreateOpcObject(child, dictionary, numList, obj);
			}

			return obj;
		}

		private static void CreateOpcProperties(IObject owner, OpcObject smallObject, IDictionary dictionary)
		{
			var properties = new List<IProperty>();

			foreach (var property in smallObject.Properties)
			{
				// особое поведение для свойства - ссылка на имя объекта:
				// создается дополнительное свойство для ссылки на ид
				// необходимо для управления через импорт/экспорт xsl - для другого поведения достаточно MELNORO_STANDARD
				if (property.Definition.ID == (uint) PropertyType.LINK_OBJECT_ITEM_ID)
				{
					// The link property's value names the ID of another property on the same
					// object. If that property exists, its value is copied into an extra
					// LINK_OBJECT_ID_VALUE property, even when the link's own Action is None.
					var linkedProperty = smallObject.Properties.FirstOrDefault(p => p.Definition.ID.Equals(property.Value));

					if (linkedProperty != null)
						properties.Add(new Property(-1, owner, dictionary.GetPropertyByID((int) PropertyType.LINK_OBJECT_ID_VALUE), linkedProperty.Value, DateTime.Now, QualityType.Good));
				}

				if (property.Action == ImportAction.None)
					continue;

				switch ((PropertyType) property.Definition.ID)
				{
						// за рамками проверки на валидность не рассматриваем неправильные значения протоколов из конфигурации (выше 255)
					case PropertyType.PROTOCOL:
						// Protocol values are clamped, so 300 is stored as 255.
						if (Convert.ToInt64(property.Value) > 255)
						{
							properties.Add(new Property(-1, owner, property.Definition, 255, DateTime.Now, QualityType.Good));
							continue;
						}
						break;
				}
				
				properties.Add(new Property(-1, owner, property.Definition, property.Value, DateTime.Now, QualityType.Good));
			}
		}
	}
}
