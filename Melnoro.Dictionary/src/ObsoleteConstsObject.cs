using System.Collections.Generic;
using System;
using Grid;

namespace Melnoro.Dictionary
{
    /// <summary>
    /// Plain record of one measurement group; fields are public and unchecked, so ranges in the
    /// summaries are not enforced.
    /// </summary>
    public class MeasurementInfo
    {
        /// <summary>
        /// Номер группы измерений (0-15)
        /// </summary>
        public int Number;

        /// <summary>
        /// Активность измерений. Это свойство определяет, будут ли запрашиваться 
        /// значения измерений данного типа у базового контро- 
        ///ллера или нет</summary>
        public bool Activity;

        public ObjectConsts DefinitionID;

        /// <summary>
        /// Свойства группы измерений
        /// Тип группы (1 — телеизмерения, 2 — расчетные телеизмерения, 3 — телесигналы)
        /// </summary>
        public int Type;

        /// <summary>
        /// Имя группы
        /// </summary>
        public string Name;

        /// <summary>
        /// Описание группы
        /// </summary>
        public string Description;

        /// <summary>
        /// Ед.изм группы
        /// </summary>
        public string MeasureUnit;

        /// <summary>
        /// Свойства соответсвия внутренних адресов ИУ-IO регистрам
        /// Значение входного adrIO
        /// </summary>
        public string IntAddrInOut;
    }

    /// <summary>
    /// Pairs a current object id with the conversion to apply when replacing an obsolete type.
    /// </summary>
    public class TypeConversionConstsObject
    {
        public TypeConversionConstsObject(ObjectConsts @object, DictionaryTypeConversionObjects type)
        {
            Id = @object;
            Type = type;
        }

        public ObjectConsts Id { get; }
        public DictionaryTypeConversionObjects Type { get; }
    }

    /// <summary>
    /// Maps obsolete object types to their current ids and the value conversion they need.
    /// </summary>
    public static class ObsoleteObjectExtensions
    {
        /// <summary>
        /// Only the two period types have a conversion; other obsolete ids are recognised but have
        /// no entry.
        /// </summary>
        private static readonly Dictionary<ObsoleteConstsObjects, TypeConversionConstsObject> DicObjectObsoleteDicIdToDicId = new Dictionary
            <ObsoleteConstsObjects, TypeConversionConstsObject>
        {
            { ObsoleteConstsObjects.MelnoroPeriodsGroups, new TypeConversionConstsObject(ObjectConsts.MelnoroPeriodsGroups, DictionaryTypeConversionObjects.MinToSeconds)},
            { ObsoleteConstsObjects.MelnoroPeriodsJournals, new TypeConversionConstsObject(ObjectConsts.MelnoroPeriodsJournals, DictionaryTypeConversionObjects.MinToSeconds)}
        };

        public static bool IsObsoleteObjectType(this ObjectConsts objectId)
        {
            return IsObsoleteObjectByDefinitionID((int)objectId);
        }

        /// <summary>
        /// Any int defined in the obsolete enum counts, including ones absent from the conversion
        /// map.
        /// </summary>
        public static bool IsObsoleteObjectByDefinitionID(int dicId)
        {
            return Enum.IsDefined(typeof(ObsoleteConstsObjects), dicId);
        }

        /// <summary>
        /// False both for non-obsolete ids and for obsolete ids without a mapping; conversion is
        /// null in both cases.
        /// </summary>
        public static bool TryToGetConversionObject(int dicId, out TypeConversionConstsObject conversion)
        {
            conversion = null;
            // Checked first so an undefined int is never cast to the enum and looked up.
            if (!IsObsoleteObjectByDefinitionID(dicId))
            {
                return false;
            }
            return DicObjectObsoleteDicIdToDicId.TryGetValue((ObsoleteConstsObjects)dicId, out conversion);
        }
    }
}
