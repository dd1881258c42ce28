namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    /// Статусы комплекса
    /// </summary>
    public enum KP_CommonStatus_ControllerStatus
    {
        /// <summary>
        /// Unknown is -1, so Initialization..Service take 0..3 implicitly.
        /// </summary>
        Unknown = -1,

        /// <summary> Состояние инициализации </summary>        
        Initialization,

        /// <summary> Состояние работы </summary>        
        AtWork,

        /// <summary> Состояние критической неисправности </summary>        
        CriticalFault,

        /// <summary> Состояние сервисного обслуживания</summary>        
        Service,

        /// <summary> Состояние не определено </summary>        

        Undefined = 0x000F, //только 4 младших бита
    };
}
