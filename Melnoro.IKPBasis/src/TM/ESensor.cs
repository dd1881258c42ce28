/*
 * Gives each TM input range a distinct consecutive integer code from 0 to 16. The explicit values
 * keep the codes fixed if members are reordered.
 */
namespace Melnoro.IKPBasis.TM
{
    /// <summary>
    /// Диапазоны ТМ
    /// </summary>
    public enum ESensor
    {
        sen_0_5  = 0,
        sen_4_20 = 1,
        sen_0_20 = 2,
        sen_0_10 = 3,
        sen_m5_0_5 = 4,
        sen_0_2d5_5 = 5,
        sen_4_12_20 = 6,
        sen_m20_0_20 = 7,
        sen_m5_5 = 8,
        sen_m20_20 = 9,
        PositiveUnipolar = 10,
        Sensor0_5mA = 11,
        Sensor4_20mA = 12,
        Sensor_0040R = 13,
        Sensor_0062R = 14,
        Sensor_1005R = 15,
        ZeroFive = 16,
    }
}
