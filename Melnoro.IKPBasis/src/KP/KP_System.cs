namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    /// Система
    /// </summary>
    public enum KP_System
    {
        /// <summary> QNX425 версии контроллера ЦП2.nn, МП-02.nn, МП-04.nn </summary>
        QNX425 = 0,

        /// <summary> Linux 2.6 для УСПД-01.nn </summary>
        Linux2_6,

        /// <summary> Linux 4.xx для КПР-01M </summary>
        Linux4_xx,
        CP1 = 3,
        CP2 = 4,
        KP = 6,
        KP2 = 7,
        KP3 = 8,
        Mastak = 9,
    };   
}
