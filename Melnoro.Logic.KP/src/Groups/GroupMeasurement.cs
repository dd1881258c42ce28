/*
 * Defines measurement group kinds with fixed numeric codes, and a narrower enum whose members
 * reuse those codes, so a value converts between the two by an integer cast.
 */
using Melnoro.IKPBasis.KP;

namespace Melnoro.Logic.KP.Groups
{
    public enum GMeasurement
    {
        Undefined = -1,
        Different = 0,
        
        TI = 1,
        TII = 2,
        TIT = 3,
        
        TS = 4,
        TS3 = 5,
        DTS = 6,
        
        TU = 7,
        CmdTU = 8,
        DTU = 9,
        
        StateTU = 10,
        State = 11,

        Energy = 12,

        Retransmition = 100,
    }

    /// <summary>
    /// Codes with no member here, such as TI (1) or TS3 (5), become unnamed values when cast to
    /// this enum.
    /// </summary>
    public enum SimilarGMeasurement
    {
        Undefined = -1,
        Different = 0,

        TIT = (int)GMeasurement.TIT,
        TII = (int)GMeasurement.TII,

        TS = (int)GMeasurement.TS,
        DTS = (int)GMeasurement.DTS,

        TU = (int)GMeasurement.TU,
        DTU = (int)GMeasurement.DTU,

        Energy = (int)GMeasurement.Energy,
        Retransmition = (int)GMeasurement.Retransmition,
    }

}
