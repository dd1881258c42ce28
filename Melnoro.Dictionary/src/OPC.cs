using System;
using System.Collections.Generic;
using System.Globalization;
using OPCBase;
using Melnoro.IKPBasis.ASUTP;

namespace Melnoro.Dictionary
{
    /// <summary>
    /// Вспомогательные функции для работы с OPC
    /// </summary>
    public class OPC
    {
        private static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;
        /// <summary>
        /// TryParseExact tries these in order and takes the first match, so a string that fits more
        /// than one layout is read by the earlier format.
        /// </summary>
        private static readonly string[] DateFormats = new string[] // в строгом порядке приоритета
        {
            "dd.MM.yyyy H:mm:ss",
            "dd.MM.yy HH:mm:ss.fff",
            "dd.MM.yy HH:mm:ss,fff",
            "HH:mm:ss",
            "dd.MM.yy HH:mm:ss",
            "HH:mm:ss,fff",
            "HH:mm:ss.fff",
            "dd.MM.yy",
            "dd.MM.yyyy",
            "d.MM.yyyy",
            "HH:mm"
        };

        internal static int SecondsFromBeginTime(string strDateTime)
        {
            // Seconds since the OLE Automation base date, 30.12.1899; for example "00:01:00" gives
            // 60. A date too far from that base for an int gives 0, as an unreadable value does.
            var seconds = (StringToDateTime(strDateTime) - (DateTime.FromOADate(0))).TotalSeconds;
            return seconds > int.MaxValue || seconds < int.MinValue ? 0 : (int)seconds;
        }
        internal static DateTime StringToDateTime(string Value)
        {
            // Empty, "0" and unparseable strings all map to the OA base date, so they give 0
            // seconds.
            if (string.IsNullOrWhiteSpace(Value) == true) // Пустая строка "" Помечаем как DateTime.FromOADate(0)
                return DateTime.FromOADate(0);

            if (Value == "0") //"0" - Трактуем как DateTime.FromOADate(0)
                return DateTime.FromOADate(0);

            DateTime result;
            // NoCurrentDateDefault makes a time-only string come back with date 0001-01-01 instead
            // of today.
            if (DateTime.TryParseExact(Value, DateFormats, InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out result) == false)
                return DateTime.FromOADate(0);

            // A time-only value is moved onto the OA base date, so "HH:mm" becomes a time offset
            // from that date.
            if (result.Year == 1 && result.Month == 1 && result.Day == 1)
                result = new DateTime(1899, 12, 30) + (result - result.Date);

            return result;
        }

        /// <summary>
        /// Получить полное имя параметра
        /// </summary>
        /// <param name="measure">родитель параметра</param>
        /// <returns></returns>
        internal static string NameFullMeasure(OPCBase.IObject measure)
        {
            OPCBase.IObject parent = measure.Parent;

            //Если родителя нет, то находимся у основания и ни чего не дабавляем. Иначе дабавляем имя родителя.
            return parent?.Parent == null ? measure.Name : NameFullMeasure(parent) + "." + measure.Name;
        }
        /// <summary>
        /// Конфигурация базы
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        internal static IEnumerable<IObject> GetConfig(IObject parent)
        {
            foreach (var child in parent.Children)
            {
                // The search goes depth-first and still descends into a matching node, so nested
                // config objects are also returned.
                if (child.Definition.Type == ObjectType.IObject && ExtensionMain.IsConfigDicObject(child.Definition.UserID))
                    yield return child;
                foreach (var config in GetConfig(child))
                    yield return config;
            }
        }
        /// <summary>
        /// перечень дискретных и аналоговых значений
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        internal static IEnumerable<IObject> GetMeasures(IObject parent)
        {
            foreach (var child in parent.Children)
            {
                // Matching nodes are also searched, so measures nested under measures are returned
                // too.
                if (ExtensionMain.IsMeasureDicObject(child.Definition))
                    yield return child;
                foreach (var measure in GetMeasures(child))
                    yield return measure;
            }
        }

        internal static int GetPropertyValue(IObject node, OPCBase.PropertyType propertyType, int defValue)
        {
            int result;
            var resultProperty = node.PropertyByID((int) propertyType);

            if (resultProperty != null)
            {
                var strResult = resultProperty.Value;

                // Value is converted with ToString, so a null Value throws here rather than
                // falling back to defValue.
                if (!int.TryParse(strResult.ToString(), out result))    
                    result = defValue;
            }
            else {
                result = defValue;    
            }

            return result;
        }

        internal static IPropertyDefinition GetPropertyDefinition(IObject node, OPCBase.PropertyType propertyType)
        {
            return node.PropertyByID((int) propertyType)?.Definition;
        }
    }
}
