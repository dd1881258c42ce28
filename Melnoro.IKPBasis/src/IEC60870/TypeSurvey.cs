/*
 * Numbers survey and data types as plain integers. Only UNKNOWN, REQUEST and the station and group
 * entries follow a numeric scheme; every later member has its own explicit value, 37 through 64.
 */
using System.Diagnostics.CodeAnalysis;

namespace Melnoro.IKPBasis.IEC60870
{
    /// <summary>
    /// BY_STATION is 20 and BY_GROUP_n is 20 + n, so BY_GROUP_16 is 36, the same numbers as
    /// GlobalPAnswer and GroupNPAnswer in TransferReason.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    // Идентификатор типа данных
    public enum TypeSurvey
    {
        /// <summary>
        /// UNKNOWN is 0, so a zero-initialised field reads as unknown; values 1..4 and 6..19 have
        /// no member.
        /// </summary>
        UNKNOWN = 0,
        /// <summary>
        /// REQUEST is 5, matching TransferReason.QData.
        /// </summary>
        REQUEST = 5,  // Команда общего опроса
        BY_STATION = 20,  // General Interrogation Общий опрос станции

        /// <summary>
        /// The group members are implicit, so inserting a member above BY_GROUP_16 shifts it to 37,
        /// the same value as Basic.
        /// </summary>
        BY_GROUP_1,
        BY_GROUP_2,
        BY_GROUP_3,
        BY_GROUP_4,
        BY_GROUP_5,
        BY_GROUP_6,
        BY_GROUP_7,
        BY_GROUP_8,
        BY_GROUP_9,
        BY_GROUP_10,
        BY_GROUP_11,
        BY_GROUP_12,
        BY_GROUP_13,
        BY_GROUP_14,
        BY_GROUP_15,
        BY_GROUP_16,
        /// <summary>
        /// From here each value is explicit, so reordering these lines changes nothing. The match
        /// with TransferReason ends at 36, since 37 there is GlobalCountersPAnswer.
        /// </summary>
        Basic = 37,
        ChangeAnalogMeasurement5 = 38,
        DefaultSVRequest0 = 39,
        F104RequestCommonData = 40,
        FLOAT = 41,
        Journals = 42,
        MINPairAnalogMeteringValueTI20 = 43,
        MINPairAnalogMeteringValueTI22 = 44,
        MINPairAnalogMeteringValueWith8BitCounterTI21 = 45,
        MeteringThreePhaseSystemDoubleRegisterTI25 = 46,
        MeteringThreePhaseSystemSingleRegisterTI24 = 47,
        MeteringThreePhaseSystemTripleRegisterTI26 = 48,
        ModbusReserveControllerOnly = 49,
        PairExtremumIntegralValueTI32 = 50,
        PairExtremumIntegralValueTI33 = 51,
        PairExtremumIntegralValueWith8BitCounterTI34 = 52,
        PairExtremumIntegralValueWith8BitCounterTI35 = 53,
        PairExtremumIntegralValueWith8BitCounterTI36 = 54,
        Pev = 55,
        RG = 56,
        Read = 57,
        TS5 = 58,
        TYPEPARAM_Time = 59,
        ThreePhaseSignalValueDeviationRMSImpulseTI31 = 60,
        ThreePhaseSignalValueFormFactorTI29 = 61,
        ThreePhaseSignalValueImpulseShapeFactorTI30 = 62,
        ThreePhaseSignalValueVibrationAmplitudeFourPhaseHallRectifierTI28 = 63,
        ThreePhaseSignalValueVibrationAmplitudeRectifierTI27 = 64,
    }
}
