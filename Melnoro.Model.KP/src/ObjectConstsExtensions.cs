/*
 * Static tables of device definition IDs used to classify an object definition ID.
 * OutdatedDeviceDefinitionIds holds two-element ID arrays, and the HashSet fields group
 * ObjectConsts values for internal TIT parameters by processor and by KPR variant. The private
 * dictionaries map a start constant to an end constant. Each public Is… extension on int asks
 * InRanges whether the ID falls inside any pair of its own dictionary. All tables are built once,
 * when the class is first used; a duplicate start key in a dictionary initializer would throw at
 * that point and make the whole class unusable.
 */
using Grid;

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Holds only static data and extension methods, so each answer depends only on the ID passed
    /// in.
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
            ObjectConsts.MelnoroMeterTI,
            ObjectConsts.MelnoroHotReserveActiveKP1,
            ObjectConsts.MelnoroHotReserveActiveKP2,
            ObjectConsts.MelnoroControlSOEV,
            ObjectConsts.MelnoroSTARTDT,
            ObjectConsts.MelnoroConnectedPU,
        };

        //TIT: Процессор: QNX
        public static readonly System.Collections.Generic.HashSet<ObjectConsts> InternalTITParametersMPOnQNX = new System.Collections.Generic.HashSet<ObjectConsts>
        {
            ObjectConsts.MelnoroPowerSupply,
        };

        //TIT: Процессор: Linux(CP2)
        public static readonly System.Collections.Generic.HashSet<ObjectConsts> InternalTITParametersMPOnLinux = new System.Collections.Generic.HashSet<ObjectConsts>
        {
            ObjectConsts.MelnoroRequestSettingsIVK,
            ObjectConsts.MelnoroDiskSize,
            ObjectConsts.MelnoroFreeSpace,
            ObjectConsts.MelnoroSubstationName,
            ObjectConsts.MelnoroTemperature,
            ObjectConsts.MelnoroCurrentCommunicationChannelNumber,
            ObjectConsts.MelnoroNumberCommunicationChannelsIVK,
            ObjectConsts.MelnoroHotReserveCurrentMPStatus,
            ObjectConsts.MelnoroHotReservePartnerMPStatus,
            ObjectConsts.MelnoroHotReserveGeneralConditions,
            ObjectConsts.MelnoroHotReserveMalfunctionsOfMPCommunicationChannels,
        };

        //TIT: Внутренние для КПР
        public static readonly System.Collections.Generic.HashSet<ObjectConsts> InternalTITGroupsKPR = new System.Collections.Generic.HashSet<ObjectConsts>
        {
            ObjectConsts.MelnoroInputMeasurementProductIdentificationParameters_Group,
            ObjectConsts.MelnoroInputMeasurementCommunicationStatus_Group,
            ObjectConsts.MelnoroInputMeasurementObjectModel_Group,
        };

        //TIT: Внутренние для КПР (имеется счетчик)
        public static readonly System.Collections.Generic.HashSet<ObjectConsts> InternalTITGroupsKPRWithMeter = new System.Collections.Generic.HashSet<ObjectConsts>
        {
            ObjectConsts.MelnoroInputMeasurementHarmonicCoefficients_Group,
            ObjectConsts.MelnoroInputMeasurementTIT_Group,
            ObjectConsts.MelnoroInputMeasurementInstantCurrent_Group,
            ObjectConsts.MelnoroInputMeasurementProductParameters_Group,
            ObjectConsts.MelnoroInputMeasurementCurrentDataPKE_Group,
            ObjectConsts.MelnoroInputMeasurementCurrentDataAverage_Group,
            ObjectConsts.MelnoroOscillographyConfiguration,
        };

        /// <summary>
        /// Диапазоны внутренних ТИТ для Linux (CP2)
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts> InternalTITRangesKPOnLinux = new System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts>
        {
            { ObjectConsts.MelnoroInputMeasurementHarmonicCoefficients_Start, ObjectConsts.MelnoroInputMeasurementHarmonicCoefficients_End },
            { ObjectConsts.MelnoroInputMeasurementTIT_Start, ObjectConsts.MelnoroInputMeasurementTIT_End },
            { ObjectConsts.MelnoroInputMeasurementInstantCurrent_Start, ObjectConsts.MelnoroInputMeasurementInstantCurrent_End },
            { ObjectConsts.MelnoroInputMeasurementProductParameters_Start, ObjectConsts.MelnoroInputMeasurementProductParameters_End },
            { ObjectConsts.MelnoroInputMeasurementCurrentDataPKE_Start, ObjectConsts.MelnoroInputMeasurementCurrentDataPKE_End },
            { ObjectConsts.MelnoroInputMeasurementCurrentDataAverage_Start, ObjectConsts.MelnoroInputMeasurementCurrentDataAverage_End },
            { ObjectConsts.MelnoroInputMeasurementCommunicationStatus_Start, ObjectConsts.MelnoroInputMeasurementCommunicationStatus_End },
            { ObjectConsts.MelnoroInputMeasurementProductIdentificationParameters_Start, ObjectConsts.MelnoroInputMeasurementProductIdentificationParameters_End },
        };

        /// <summary>
        /// Диапазоны внутренних ТИТ для КП
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts> InternalTITRangesKP = new System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts>
        {
            { ObjectConsts.MelnoroIOCommonKP_Start, ObjectConsts.MelnoroIOCommonKP_End },
            { ObjectConsts.MelnoroIOHotReserveKP_Start, ObjectConsts.MelnoroIOHotReserveKP_End },
            { ObjectConsts.MelnoroIOUspdKP_Start, ObjectConsts.MelnoroIOUspdKP_End },
            { ObjectConsts.MelnoroIOSoevKP_Start, ObjectConsts.MelnoroIOSoevKP_End },
            { ObjectConsts.MelnoroIOCommon_Start, ObjectConsts.MelnoroIOCommon_End },
            { ObjectConsts.MelnoroIOChannelStatistics_Start, ObjectConsts.MelnoroIOChannelStatistics_End },
        };

        /// <summary>
        /// Энергия по умолчанию на 100 значения ИО
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts> IUDefaultIOEnergy = new System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts>
        {
            { ObjectConsts.MelnoroCEE_Energy_Profile1APlus, ObjectConsts.MelnoroCEE_Energy_Profile1RMinus },
            { ObjectConsts.MelnoroCEE_Energy_Profile2APlus, ObjectConsts.MelnoroCEE_Energy_DayRMinus },
            { ObjectConsts.MelnoroCEE_Energy_ResetReadingAPlus, ObjectConsts.MelnoroCEE_Energy_ResetReadingRMinus },
        };

        /// <summary>
        /// ИО по умолчанию
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts> IUDefaultIO = new System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts>
        {
            { ObjectConsts.MelnoroIU_IO_Start, ObjectConsts.MelnoroIU_IO_End },
            { ObjectConsts.MelnoroCEE_IO_Start, ObjectConsts.MelnoroCEE_IO_End },
        };

        /// <summary>
        /// True when definitionID lies within any Linux (CP2) measurement start–end pair, with the
        /// end constant counted as inside.
        /// </summary>
        public static bool IsInternalTITMeasurementsKPOnLinux(this int definitionID)
        {
            // Checked ranges are the harmonic coefficients, TIT, instant current, product
            // parameters, PKE, average, communication status and product identification blocks;
            // the object model and oscillography constants from the group sets have no range here.
            return InRanges(InternalTITRangesKPOnLinux, definitionID);
        }

        /// <summary>
        /// Same test against the KP blocks listed in InternalTITRangesKP.
        /// </summary>
        public static bool IsInternalTITRangesKP(this int definitionID)
        {
            return InRanges(InternalTITRangesKP, definitionID);
        }

        /// <summary>
        /// The energy table pairs two CEE energy constants per entry and is tested as ranges, so
        /// every ID numerically between them matches, not only the two named ones.
        /// </summary>
        public static bool IsIUDefaultIOEnergy(this int definitionID)
        {
            return InRanges(IUDefaultIOEnergy, definitionID);
        }

        /// <summary>
        /// Matches IDs inside the IU or CEE start–end blocks.
        /// </summary>
        public static bool IsIUDefaultIO(this int definitionID)
        {
            return InRanges(IUDefaultIO, definitionID);
        }

        /// <summary>
        /// Each entry is read with the key as the lower bound and the value as the upper bound; an
        /// empty table answers false without looping.
        /// </summary>
        static bool InRanges(System.Collections.Generic.Dictionary<ObjectConsts, ObjectConsts> ranges, int definitionID)
        {
            if (ranges.IsNullOrEmpty())
            {
                return false;
            }

            foreach (var range in ranges)
            {
                // A pair whose key is greater than its value contains nothing and never matches.
                if (InRange(range.Key, range.Value, definitionID))
                {
                    // Stops at the first pair that contains the ID, so the order of entries and
                    // any overlap between pairs cannot change the answer.
                    return true;
                }
            }

            // Reached only when no pair contains the ID.
            return false;
        }

        static bool InRange(ObjectConsts min, ObjectConsts max, int value)
        {
            // Bounds are inclusive and compared after casting to int; for a pair (100, 120), both
            // 100 and 120 match, while 99 and 121 do not.
            return value >= (int)min && value <= (int)max;
        }

        #endregion Внутренние ТИТ
    }
}
