using Grid;

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Static lookup tables of definition IDs. Each range table maps an inclusive lower bound (key)
    /// to an inclusive upper bound (value).
    /// </summary>
    public static class ObjectConstsExtensions
    {
        /// <summary>
        /// Список Id объектов замененных и устаревших
        /// </summary>
        public static readonly int[][] OutdatedDeviceDefinitionIds = {
			new []{200895, 200904}, // TS113R
			new []{200895, 200905}, // TS113E
			new []{200895, 200906}, // TS114R
			new []{200895, 200907}, // TS114E
			new []{200895, 200925}, // TS121R
			new []{200895, 200926}, // TS121E
			new []{200895, 200927}, // TS122R
			new []{200895, 200928}, // TS122E
			new []{200895, 200929}, // TS123R
			new []{200895, 200930}, // TS123E
			new []{200895, 200931}, // TS124R
			new []{200895, 200932}, // TS124E
			new []{200895, 200933}, // TS184R
			new []{200895, 200934}, // TS184E
			new []{200895, 200935}, // TS185R
			new []{200895, 200936}, // TS185E
        };

        #region Внутренние ТИТы

        //TIT: Процессор: ТРМ1
        public static readonly System.Collections.Generic.HashSet<ObjectConsts> InternalTITParametersMP = new System.Collections.Generic.HashSet<ObjectConsts>
        {
            (ObjectConsts)200444,
            (ObjectConsts)200447,
            (ObjectConsts)200448,
            (ObjectConsts)200446,
            (ObjectConsts)200365,
            (ObjectConsts)200364,
        };

        //TIT: Процессор: QNX
        public static readonly System.Collections.Generic.HashSet<ObjectConsts> InternalTITParametersMPOnQNX = new System.Collections.Generic.HashSet<ObjectConsts>
        {
            (ObjectConsts)200317,
        };

        //TIT: Процессор: Linux(CP2)
        public static readonly System.Collections.Generic.HashSet<ObjectConsts> InternalTITParametersMPOnLinux = new System.Collections.Generic.HashSet<ObjectConsts>
        {
            (ObjectConsts)200783,
            (ObjectConsts)200784,
            (ObjectConsts)200785,
            (ObjectConsts)200786,
            (ObjectConsts)200787,
            (ObjectConsts)200788,
            (ObjectConsts)200789,
            (ObjectConsts)200790,
            (ObjectConsts)200791,
            (ObjectConsts)200792,
            (ObjectConsts)200793,
        };

        //TIT: Внутренние для КПР
        public static readonly System.Collections.Generic.HashSet<ObjectConsts> InternalTITGroupsKPR = new System.Collections.Generic.HashSet<ObjectConsts>
        {
            (ObjectConsts)200617,
            (ObjectConsts)200640,
            (ObjectConsts)200637,
        };

        //TIT: Внутренние для КПР (имеется счетчик)
        public static readonly System.Collections.Generic.HashSet<ObjectConsts> InternalTITGroupsKPRWithMeter = new System.Collections.Generic.HashSet<ObjectConsts>
        {
            (ObjectConsts)200702,
            (ObjectConsts)200718,
            (ObjectConsts)200510,
            (ObjectConsts)200608,
            (ObjectConsts)200665,
            (ObjectConsts)200557,
            (ObjectConsts)200759,
        };

        /// <summary>
        /// Диапазоны внутренних ТИТ для Linux (CP2)
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts> InternalTITRangesKPOnLinux = new System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts>
        {
            { (ObjectConsts)200703, (ObjectConsts)200714 },
            { (ObjectConsts)200719, (ObjectConsts)200753 },
            { (ObjectConsts)200511, (ObjectConsts)200555 },
            { (ObjectConsts)200609, (ObjectConsts)200616 },
            { (ObjectConsts)200666, (ObjectConsts)200701 },
            { (ObjectConsts)200558, (ObjectConsts)200591 },
            { (ObjectConsts)200641, (ObjectConsts)200664 },
            { (ObjectConsts)200618, (ObjectConsts)200636 },
        };

        /// <summary>
        /// Диапазоны внутренних ТИТ для КП
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts> InternalTITRangesKP = new System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts>
        {
            { (ObjectConsts)200783, (ObjectConsts)200789 },
            { (ObjectConsts)200790, (ObjectConsts)200793 },
            { (ObjectConsts)200794, (ObjectConsts)200798 },
            { (ObjectConsts)200799, (ObjectConsts)200802 },
            { (ObjectConsts)200803, (ObjectConsts)200813 },
            { (ObjectConsts)200814, (ObjectConsts)200893 },
        };

        /// <summary>
        /// Энергия по умолчанию на 100 значения ИО
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts> IUDefaultIOEnergy = new System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts>
        {
            { (ObjectConsts)200904, (ObjectConsts)200907 },
            { (ObjectConsts)200925, (ObjectConsts)200936 },
            { (ObjectConsts)200502, (ObjectConsts)200505 },
        };

        /// <summary>
        /// ИО по умолчанию
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts> IUDefaultIO = new System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts>
        {
            { (ObjectConsts)200897, (ObjectConsts)200902 },
            { (ObjectConsts)200903, (ObjectConsts)200936 },
        };

        /// <summary>
        /// True when the definition ID lies inside any Linux (CP2) internal measurement range. For
        /// example, 200703 and 200714 both match, while 200715 falls between ranges and does not.
        /// </summary>
        public static bool IsInternalTITMeasurementsKPOnLinux(this int definitionID)
        {
            return InRanges(InternalTITRangesKPOnLinux, definitionID);
        }

        /// <summary>
        /// The KP ranges touch end to end. For example, 200789 closes the first range and 200790
        /// opens the second, so the whole span 200783–200893 matches.
        /// </summary>
        public static bool IsInternalTITRangesKP(this int definitionID)
        {
            return InRanges(InternalTITRangesKP, definitionID);
        }

        /// <summary>
        /// True for IDs in 200904–200907, 200925–200936 or 200502–200505.
        /// </summary>
        public static bool IsIUDefaultIOEnergy(this int definitionID)
        {
            return InRanges(IUDefaultIOEnergy, definitionID);
        }

        /// <summary>
        /// The two ranges leave a gap: 200897–200902 and 200903–200936 are contiguous, so any ID
        /// from 200897 to 200936 matches.
        /// </summary>
        public static bool IsIUDefaultIO(this int definitionID)
        {
            return InRanges(IUDefaultIO, definitionID);
        }

        /// <summary>
        /// Linear scan over the table; the result is only a bool, so the order of entries does not
        /// change it. An empty table always gives false.
        /// </summary>
        static bool InRanges(System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts> ranges, int definitionID)
        {
            if (ranges.IsNullOrEmpty())
            {
                return false;
            }

            foreach (var range in ranges)
            {
                // Stops at the first range that contains the ID.
                if (InRange(range.Key, range.Value, definitionID))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Both bounds are inclusive and compared as ints. A pair whose min is above its max
        /// matches nothing.
        /// </summary>
        static bool InRange(ObjectConsts min, ObjectConsts max, int value)
        {
            return value >= (int)min && value <= (int)max;
        }

        #endregion Внутренние ТИТ
    }
}
