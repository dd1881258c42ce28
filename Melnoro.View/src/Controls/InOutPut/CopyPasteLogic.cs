using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Grid;
using Melnoro.ViewModel.PageViewModels.Addressing;

namespace Melnoro.View.Controls.InOutPut
{
    /// <summary>
    /// Логика копирования и вставки содержимого ячейки грида.
    /// </summary>
    public static class CopyPasteLogic
    {
        /// <summary>
        /// Копируемое значение.
        /// </summary>
        private static List<Syncfusion.UI.Xaml.Grid.GridCellInfo> _copyList;

        private const string ActivityAddressingDataTemplate = @"ActivityAddressing\[(\d+)\]";

        /// <summary>
        /// Установить значения по умолчанию.
        /// </summary>
        /// <param name="pasteObjet">Объект ранее скопиным объектом со свойством pasteProperty.</param>
        /// <param name="pasteProperty">Свойство, под которым размещен объект pasteObjet.</param>
        /// <param name="newValueProperty">Новое значение свойства.</param>
        /// <returns>Истина - если в случае успешного изменения значения свойства.</returns>
        public static bool SetDefaultValue(object pasteObjet, string pasteProperty, object newValueProperty)
        {
            // Cells bound to Name, ParentName or OriginalDataValue are never reset; the call
            // reports failure so the caller leaves them untouched.
            if (pasteProperty.Equals("Name") || pasteProperty.Equals("ParentName") ||
                pasteProperty.Equals("OriginalDataValue")) return false;

            // May replace pasteObjet with the nested IPropertyBase it resolves to, so the setter
            // below writes into that inner object.
            var info = GetPropertyInfoRec(pasteProperty, ref pasteObjet);
            if (info == null) return false;

            try
            {
                // Array-backed columns are reset element by element through Copy, which writes 200
                // into the indexed element rather than newValueProperty.
                if (info.PropertyType == typeof(IPropertyBase[]))
                {
                    return Copy(pasteProperty, pasteObjet, 200); //Default_Value
                }
                // String properties receive the ToString form of the new value; every other type
                // gets the object as is, and a type mismatch lands in the catch.
                info.SetValue(pasteObjet,
                    info.PropertyType == typeof(string) ? newValueProperty.ToString() : newValueProperty, null);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Задать значения.
        /// </summary>
        /// <param name="pasteObjet">Объект ранее скопиным объектом со свойством pasteProperty.</param>
        /// <param name="pasteProperty">Свойство, под которым размещен объект pasteObjet.</param>
        /// <returns>Истина - если операция прошла успешно.</returns>
        public static bool SetValue(object pasteObjet, string pasteProperty)
        {
            // Same protected columns as in SetDefaultValue: pasting into them is refused.
            if (pasteProperty.Equals("Name") || pasteProperty.Equals("ParentName") ||
                pasteProperty.Equals("OriginalDataValue")) return false;

            var info = GetPropertyInfoRec(pasteProperty, ref pasteObjet);
            if (info == null) return false;

            // Nothing was copied yet, or the list is empty: paste does nothing and reports
            // failure.
            if (_copyList == null) return false;

            var first = _copyList.FirstOrDefault();
            if (first == null) return false;

            // Only the first copied cell is used; any further cells in _copyList are ignored.
            var copyProperty = first.Column.MappingName;
            // Values copied from an OriginalDataValue column are never pasted anywhere.
            if (Regex.IsMatch(copyProperty, "OriginalDataValue")) return false;
            var copyObject = GetPropertyValue(copyProperty, first.RowData);

            try
            {
                DataAccessType accessTypeFrom;
                int indexFrom;
                DataAccessType accessTypeTo;
                int indexTo;

                // ActivityAddressing[n] to ActivityAddressing[m] is handled as a whole element
                // copy between rows, bypassing the reflection path below.
                if (IsAccessibleData(first.Column, out accessTypeFrom, out indexFrom) &&
                    IsAccessibleData(pasteProperty, out accessTypeTo, out indexTo) &&
                    accessTypeFrom == accessTypeTo)
                {
                    return SetAccessibleData(pasteObjet, accessTypeFrom, indexFrom, indexTo, first.RowData);
                }

                if (info.PropertyType == typeof(IPropertyBase[]))
                {
                    return Copy(pasteProperty, pasteObjet, copyObject);
                }

                info.SetValue(pasteObjet, info.PropertyType == typeof(string) ? copyObject.ToString() : copyObject,
                    null);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Copies one ActivityAddressing element from the source row view model into the target
        /// row; both rows must be MeasurementAddressingConfigViewModel.
        /// </summary>
        private static bool SetAccessibleData(
            object pastObject, DataAccessType type, int indexFrom, int indexTo, object copyObject)
        {
            // Indices stay -1 when the column name did not parse, so this guards against an unset
            // index.
            if (indexFrom < 0 || indexTo < 0)
                return false;

            var aConfToVM = pastObject as MeasurementAddressingConfigViewModel;
            if (aConfToVM == null)
                return false;
            var aConfFromVM = copyObject as MeasurementAddressingConfigViewModel;
            if (aConfFromVM == null)
                return false;

            if (type == DataAccessType.ActivityAddressing)
                aConfToVM.ActivityAddressing[indexTo] = aConfFromVM.ActivityAddressing[indexFrom];
            else
                return false;

            return true;
        }

        internal static bool IsAccessibleData(
            Syncfusion.UI.Xaml.Grid.GridColumn gridColumn, out DataAccessType type, out int index)
        {
            return IsAccessibleData(gridColumn.MappingName, out type, out index);
        }

        /// <summary>
        /// Parses names such as "ActivityAddressing[3]" into type ActivityAddressing and index 3;
        /// any other name returns false with None and -1.
        /// </summary>
        internal static bool IsAccessibleData(
            string propertyName, out DataAccessType type, out int index)
        {
            type = DataAccessType.None;
            index = -1;

            var matchAA = Regex.Match(propertyName, ActivityAddressingDataTemplate);
            if (matchAA.Success && matchAA.Groups.Count > 1)
            {
                int result;
                if (Int32.TryParse(matchAA.Groups[1].Value, out result))
                {
                    type = DataAccessType.ActivityAddressing;
                    index = result;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Задать значения.
        /// </summary>
        /// <param name="nameProperty">Имя свойства.</param>
        /// <param name="objectProperty">объект в котором находиться поле.</param>
        /// <param name="propertyCopy">Свойство объекта, которое задается.</param>
        /// <returns>Истина - если операция прошла успешно.</returns>
        private static bool Copy(string nameProperty, object objectProperty, object propertyCopy)
        {
            try
            {
                // The index is read before IsPu is checked; a name without brackets falls back to
                // the ValueUnit number.
                var index = GetNumberCenterPu(nameProperty);
                if (!IsPu(nameProperty)) return false;

                var info = GetPropertyInfo(nameProperty, objectProperty);
                var infoObjects = info.GetValue(objectProperty, null) as IPropertyBase[];
                // A null array or null element is skipped silently but still reported as success.
                if (infoObjects != null && infoObjects[index] != null)
                {
                    infoObjects[index].Value = propertyCopy;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Получить чило из имени объекта.
        /// </summary>
        /// <param name="name"> Имя объекта.</param>
        /// <param name="pattern"> Регулярное выражение.</param>
        /// <param name="defVal"> Значение по умолчанию.</param>
        /// <returns> Чило из имени объекта.</returns>
        public static short GetNum(string name, string pattern, short defVal = -1)
        {
            var  stt =Regex.Split(name, pattern);
            var firstItem = stt.FirstOrDefault();
            short num;
            // Pieces equal to the leading piece are skipped even if they hold the number.
            var sss = stt.Where(r => r != firstItem).FirstOrDefault();
            return Int16.TryParse(sss, out num) ? num : defVal;
        }

        /// <summary>
        /// With isFirst the text before the first match is returned, otherwise the text after the
        /// last match.
        /// </summary>
        public static string GetName(string name, string pattern, bool isFirst)
        {
            return isFirst ? Regex.Split(name, pattern).FirstOrDefault() : Regex.Split(name, pattern).LastOrDefault();
        }

        /// <summary>
        /// Получить свойство из объекта.
        /// </summary>
        /// <param name="nameProperty">Имя свойства.</param>
        /// <param name="objectProperty">объект в котором находиться поле.</param>
        /// <returns>Возвращает свойство объекта.</returns>
        private static System.Reflection.PropertyInfo GetPropertyInfoRec(string nameProperty, ref object objectProperty)
        {
            System.Reflection.PropertyInfo info = null;
            // A number found before "ValueUnit" means the full name is looked up; otherwise the
            // part before ".ValueUnit" is used.
            if (GetNum(nameProperty, @"(.)ValueUnit") != -1)
                info = GetPropertyInfo(nameProperty, objectProperty);
            else
            {
                info = GetPropertyInfo(GetName(nameProperty, "." + "ValueUnit", true), objectProperty);
            }
            if (info == null) return null;

            if (info.PropertyType != typeof(IPropertyBase)) return info;
            objectProperty = info.GetValue(objectProperty, null);
            return GetPropertyInfo("Value", objectProperty);
        }

        /// <summary>
        /// Получить имя свойства.
        /// </summary>
        /// <param name="nameProperty">Имя свойства.</param>
        /// <returns>Имя свойства объекта.</returns>
        public static string GetPuPropertyName(string nameProperty)
        {
            return nameProperty.Split(new[] { '[' })[0];
        }

        /// <summary>
        /// Свойство является ли это объектом.
        /// </summary>
        /// <param name="nameProperty">Имя свойства.</param>
        /// <returns>Истина - если это свойство является объектом.</returns>
        public static bool IsPu(string nameProperty)
        {
            // True when the name holds either bracket.
            return nameProperty.IndexOf('[') >= 0 || !(nameProperty.IndexOf(']') < 0);
        }

        /// <summary>
        /// Получить индекс размещения объекта в массиве.
        /// </summary>
        /// <param name="nameProperty">Имя свойства.</param>
        /// <returns>Возвращает индекс расположения объекта в массиве .</returns>
        public static short GetNumberCenterPu(string nameProperty)
        {
            if (!IsPu(nameProperty))
                return GetNum(nameProperty, @"(.)ValueUnit");
            // For "Prop[4].ValueUnit" this takes "Prop[4]", then the text between the brackets,
            // giving 4. Non-numeric or out-of-range text throws.
            return Int16.Parse(GetName(nameProperty, "." + "ValueUnit", true).Split(new[] { '[' })[1].Split(new[] { ']' })[0]);
        }

        /// <summary>
        /// Получить ссылку на свойство.
        /// </summary>
        /// <param name="nameProperty">Имя свойства.</param>
        /// <param name="objectProperty">объект в котором находиться поле.</param>
        /// <param name="index">Индекс объетка если это массив.</param>
        /// <returns>Возвращает свойство объетка.</returns>
        public static System.Reflection.PropertyInfo GetPropertyInfo(string nameProperty, object objectProperty, int index = -1)
        {
            // Only names holding both brackets are cut down to the part before '['; the index
            // inside is ignored here.
            if (nameProperty.IndexOf('[') < 0 || nameProperty.IndexOf(']') < 0)
            {
                var sss = objectProperty.GetType();
                return sss.GetProperty(nameProperty);
            }

            else
            {
                var sss = objectProperty.GetType();
                return sss.GetProperty(GetPuPropertyName(nameProperty));
            }
        }

        /// <summary>
        /// Получить значение свойства.
        /// </summary>
        /// <param name="nameProperty">Имя свойства.</param>
        /// <param name="objectProperty">объект в котором находиться поле.</param>
        /// <returns>Возвращает значение свойства объекта.</returns>
        public static object GetPropertyValue(string nameProperty, object objectProperty)
        {
            if (GetNum(nameProperty, @"(.)ValueUnit") != -1)
                return GetPropertyInfo(nameProperty, objectProperty).GetValue(objectProperty, null);
            else
            {
                return GetValue(GetName(nameProperty, "." + "ValueUnit", true) , objectProperty);
            }
        }

        /// <summary>
        /// Получить значение.
        /// </summary>
        /// <param name="nameProperty">Имя поля.</param>
        /// <param name="objectProperty">Свойство объекта.</param>
        /// <returns>Значение по полю.</returns>
        private static object GetValue(string nameProperty, object objectProperty)
        {
            object value;
            // For indexed names the element's Value is returned when the property is an
            // IPropertyBase array; otherwise lookup falls through to the plain property.
            if (IsPu(nameProperty))
            {
                var index = GetNumberCenterPu(nameProperty);
                value = GetPropertyInfo(nameProperty, objectProperty).GetValue(objectProperty, null);
                if (value is IPropertyBase[])
                    return ((IPropertyBase[])value)[index].Value;
            }
            value = GetPropertyInfo(nameProperty, objectProperty).GetValue(objectProperty, null);
            if (value is IPropertyBase)
                return (((IPropertyBase)value).Value);
            return value;
        }

        /// <summary>
        /// Задать копируемый объект.
        /// </summary>
        /// <param name="copyObject">Копируемый объект.</param>
        public static void CopyObject(List<Syncfusion.UI.Xaml.Grid.GridCellInfo> copyObject)
        {
            // Only the reference is kept, so later changes to the list show up at paste time.
            _copyList = copyObject;
        }
    }
}
