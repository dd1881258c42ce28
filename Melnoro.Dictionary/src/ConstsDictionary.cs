using System.Collections.Generic;
using Melnoro.IKPBasis.Converter;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Dictionary
{
    public static class ConstsDictionary
    {
        public const string SpecificationIec60870 = "МЭК";
        public const string ComputedSpecificationIec60870 = "МЭК_В";
        public const string ComputedValueSpecificationIec60870 = "МЭК_З";
        public const string PropertyIdentifier = "IDT";
        public const char SpecificationDelimiter = ',';
        public const string RangeIdentifier = "..";
        public const string AccessRightWrite = "W";
        public const string AccessRightRead = "R";

        /// <summary>
        /// Only IEC 104 and 101 connections have specifications; every other type gives an empty
        /// list, never null.
        /// </summary>
        public static IEnumerable<string> GetSpecificationByTypeConnect(KP_Connect tConnect)
        {
            var result = new List<string>();

            switch (tConnect)
            {
                case KP_Connect.ON_IEC_104:
                case KP_Connect.ON_IEC_101:
                    result.Add(SpecificationIec60870);
                    result.Add(ComputedSpecificationIec60870);
                    result.Add(ComputedValueSpecificationIec60870);
                    break;
            }

            return result;
        }

        public static string GetDeviceConvertedTemplate6010(string dicTempl6010)
        {
            // Ошибка в онтологии
            if (dicTempl6010 == "АИИС_МИР_С07")
            {
                // Maps this one template name to the name used for its templates.
                return "МИР_С07";
            }
            return dicTempl6010;
        }

        /// <summary>
        /// Legacy identifiers absent here have no template; TryGetTemplateDevice then returns false
        /// and a null name.
        /// </summary>
        private static readonly Dictionary<Old_DefinitionIDs, string> DicToTemplateDevices =
                        new Dictionary<Old_DefinitionIDs, string>
                        {
                            {Old_DefinitionIDs.DEVICE_VALNEVIA_C01, "МИР_С01"},
                            {Old_DefinitionIDs.DEVICE_VALNEVIA_C03, "МИР_С03"},
                            {Old_DefinitionIDs.DEVICE_VALNEVIA_C07, "МИР_С07"},
                            {Old_DefinitionIDs.DEVICE_SET_4, "СЭТ4_ТМ_03"}
                        };

        public static bool TryGetTemplateDevice(Old_DefinitionIDs defId, out string templName)
        {
            return DicToTemplateDevices.TryGetValue(defId, out templName);
        }
    }
}
