namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    /// Схемы подключения измерительных элементов
    /// </summary>
    public enum KP_ConnectingScheme
    {
        /// <summary>
        /// Проводная, 3 трансформатора тока и напряжения
        /// </summary>
        Wired3Star3TT = 0,

        /// <summary>
        /// Проводная, 2 трансформатора тока, 3 трансформатора напряжения
        /// </summary>
        Wired3Star2TT = 1,

        /// <summary>
        /// Проводная, 4 трансформатора тока, 3 трансформатора напряжения
        /// </summary>
        Wired4Star3TT = 2,

        /// <summary>
        /// Проводная, 3 трансформатора тока,3 трансформатора напряжения
        /// </summary>
        Wired3Triangle3TT = 3,

        /// <summary>
        /// Проводная, 2 трансформатора тока, 3 трансформатора напряжения
        /// </summary>
        Wired3Triangle2TT = 4,

        /// <summary>
        /// Проводная, 2 трансформатора тока, 2 трансформатора напряжения (3 линейных)
        /// </summary>
        Wired3OpenTriangle2TT = 5,


        /// <summary>
        /// Проводная, 2 трансформатора тока, 2 трансформатора напряжения (2 линейных, 1 фазное)
        /// </summary>
        Wired3DirectInclusion2TT = 6,

        /// <summary>
        /// Проводная непосредственная, 3 токоизмерительных трансформатора тока
        /// </summary>
        Wired4DirectInclusion3TT = 7,
        Pentagon2TT = 8,
        Quadrangle3TT_4TU = 9,
        Scheme01 = 10,
        Scheme02 = 11,
        Scheme03 = 12,
        Scheme04 = 13,
        Scheme05 = 14,
        Scheme06 = 15,
        Scheme07 = 16,
        Scheme08 = 17,
        Star2TT = 18,
        Star2TT_5TU = 19,
        Star3TT = 20,
        Star3TT_4TU = 21,
        THREE_HOUR = 22,
        Triangle2TT = 23,
        Triangle3TT = 24,
    }
}
