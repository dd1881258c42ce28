/*
 * Names the languages RU, EN and KZ in Russian, English or Kazakh. The name of the language being
 * named is chosen in NameRU, NameEN and NameKZ. NameByLanguageType picks which of these to call
 * from a second language value. Unknown values fall back to Russian in both roles.
 */
namespace Melnoro.Strings
{
    public static class LanguageTypeExtensions
    {
        /// <summary>
        /// Takes the name in the requested language first and the language's own name second.
        /// </summary>
        private const string LanguageTypeNameFullFormat = "{0} - {1}";
        
        private const string LanguageTypeRU = "Русский";
        private const string LanguageTypeEN = "Английский";
        private const string LanguageTypeKZ = "Казахский";

        private const string LanguageTypeRU_EN = "Russian";
        private const string LanguageTypeEN_EN = "English";
        private const string LanguageTypeKZ_EN = "Kazakh";

        private const string LanguageTypeRU_KZ = "Орысша";
        private const string LanguageTypeEN_KZ = "Ағылшын";
        private const string LanguageTypeKZ_KZ = "Қазақ";

        /// <summary>
        /// Casting an int to an enum never fails, so the switch screens the result; any value
        /// matching none of RU, EN or KZ becomes RU.
        /// </summary>
        public static LanguageType ToEnumValue(int value)
        {
            var type = (LanguageType)value;
            switch (type)
            {
                case LanguageType.RU:
                case LanguageType.EN:
                case LanguageType.KZ:
                    return type;

                default:
                    return LanguageType.RU;
            }
        }
        /// <summary>
        /// For language EN and type RU: NameRU(EN) gives "Английский" and NameEN(EN) gives
        /// "English", so the result is "Английский - English".
        /// </summary>
        public static string FullNameByLanguageType(this LanguageType language, LanguageType type)
        {
            var type_name = language.NameByLanguageType(type);
            var full_type_name = language.NameByLanguageType();
            return string.Format(LanguageTypeNameFullFormat, type_name, full_type_name);
        }
        /// <summary>
        /// Names the language in itself, so KZ gives "Қазақ".
        /// </summary>
        public static string NameByLanguageType(this LanguageType language)
        {
            return language.NameByLanguageType(language);
        }
        /// <summary>
        /// type picks the language the name is written in; language is the one being named.
        /// </summary>
        public static string NameByLanguageType(this LanguageType language, LanguageType type)
        {
            switch (type)
            {
                case LanguageType.EN: return language.NameEN();
                case LanguageType.KZ: return language.NameKZ();
                case LanguageType.RU:
                default: return language.NameRU();
            }
        }
        /// <summary>
        /// NameRU and NameKZ follow the same mapping, each returning the Russian entry for an
        /// unknown value.
        /// </summary>
        public static string NameEN(this LanguageType language)
        {
            switch (language)
            {
                case LanguageType.EN: return LanguageTypeEN_EN;
                case LanguageType.KZ: return LanguageTypeKZ_EN;
                case LanguageType.RU:
                default: return LanguageTypeRU_EN;
            }
        }
        public static string NameRU(this LanguageType language)
        {
            switch (language)
            {
                case LanguageType.EN: return LanguageTypeEN;
                case LanguageType.KZ: return LanguageTypeKZ;
                case LanguageType.RU:
                default: return LanguageTypeRU;
            }
        }
        public static string NameKZ(this LanguageType language)
        {
            switch (language)
            {
                case LanguageType.EN: return LanguageTypeEN_KZ;
                case LanguageType.KZ: return LanguageTypeKZ_KZ;
                case LanguageType.RU:
                default: return LanguageTypeRU_KZ;
            }
        }
    }
}
