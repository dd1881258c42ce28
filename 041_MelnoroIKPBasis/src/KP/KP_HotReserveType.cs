namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    /// MainController is 0 and Reserve is 1.
    /// </summary>
    public enum KP_HotReserveType
    {
        MainController = 0,
        Reserve,

        // Основное устройство (или единственное, без горячего резерва): имена, под которыми его
        // передают вызывающие
        Main = MainController,
        Master = MainController,
        MasterKP = MainController,
        Primary = MainController,
        PrimaryKP = MainController,
        HCMain = MainController,
        MainService = MainController,
        KP_HR_MAIN = MainController,
        KP_HOT_PRIMARY = MainController,
        KP_HotReserveType_Main = MainController,
        Cold = MainController,
        OK = MainController,
        None = MainController,
        NoReserve = MainController,
        NoReserveMP = MainController,
        NoHotReserve = MainController,
        WithoutReserve = MainController,
        NOT_RESERVE_CONTROLLER = MainController,
        Single = MainController,
        SINGLE = MainController,
        AS_SINGLE = MainController,
        NotSpecified = MainController,
        Default = MainController,
        ReserveOrMain = MainController,
        Off = MainController,
        CLEAN = MainController,

        // Резервное (второе) устройство пары горячего резерва
        ReserveController = Reserve,
        Reserv = Reserve,
        ReserveKP = Reserve,
        RESERVE_CONTROLLER = Reserve,
        KP_HR_RESERVED = Reserve,
        KP_HotReserveType_Secondary = Reserve,
        Second = Reserve,
        Slave = Reserve,
        Backup = Reserve,
        Server = Reserve,
        Hot = Reserve,
        HotReserve = Reserve,
        HotReserveStandBy = Reserve,
        BuiltInHotReserve = Reserve,
        UPRG_WITH_HOT_RESERVA = Reserve,
        SelectedIsHot = Reserve,
        Exchangre = Reserve,
        g_ServerRole_Aside = Reserve,
    }
}
