using Melnoro.Model.KP;
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.Logic.KP
{
    public static class ExtensionsCustomRanges
    {
        /// <summary>
        /// Builds a text list of interfaces: with no controller, the ranges the device supports;
        /// otherwise the distinct interfaces the controller uses. Ranges [1..1] and [3..5] give
        /// "1,[3..5]".
        /// </summary>
        public static string GetInterfaceRanges(this Controller controller, Device device)
        {
            var resul = string.Empty;

            var definitionInterfaces = ExtensionsModel.SupportedInterfaces(device);
            // With no controller and no defined ranges there is nothing to list, so the result is an empty string.
            if (controller == null && (definitionInterfaces == null || definitionInterfaces.Ranges == null))
                return resul;

            if (controller == null)
            {
                foreach (var n in definitionInterfaces.Ranges)
                {
                    // A one-value range is written as the bare number rather than as brackets.
                    if (n.Min == n.Max)
                        resul += n.Min + ",";
                    else
                        resul += string.Format("[{0}..{1}],", n.Min, n.Max);
                }

                // Every entry ends with a comma, so the last one is trimmed.
                return resul.TrimEnd(',');
            }

            // A set keeps each interface once even if several controller interfaces select the
            // same one; order follows first appearance.
            var usedInterface = new HashSet<int>();
            foreach (var inter in controller.Interfaces())
            {
                var n = (int)inter.SelectInterface;

                // Without a device definition every used interface is listed; with one, only those
                // inside its ranges.
                if (definitionInterfaces == null || (definitionInterfaces != null && definitionInterfaces.InRanges(n)))
                    usedInterface.Add(n);
            }

            resul = string.Join(",", usedInterface);

            return resul;
        }

        /// <summary>
        /// Определяем, содержится ли параметр в одном из указанных диапазонов.
        /// </summary>
        /// <param name="definitionInRanges">Определение значения, содержит метаинформацию о вохможных диапазонах значения.</param>
        /// <param name="value">Значения для проверки.</param>
        /// <returns>Возращает истину, если значение попадает в указанный диапазон или когда деаызона не определены.</returns>
        public static bool InRanges(this Grid.IPropertyDefinition definitionInRanges, double value)
        {
            // A missing definition or missing ranges means no restriction, so any value passes.
            if (definitionInRanges == null)
                return true;

            if (definitionInRanges.Ranges == null)
                return true;

            return definitionInRanges.Ranges.Any(r => InRange(value, r));
        }

        /// <summary>
        /// Определяем, содержится ли параметр в указанном диапазоне.
        /// </summary>
        /// <param name="value">Значения для проверки.</param>
        /// <param name="range">Конкретницй диапазон.</param>
        /// <returns>Возращает истину, если диапазон не определен или значение попадает в указанный диапазон.</returns>
        public static bool InRange(double value, Grid.IValueRange range)
        {
            if (range == null)
                return true;

            // Both bounds are inclusive: 5 is in [5..10].
            return range.Min <= value && value <= range.Max;
        }
    }
}
