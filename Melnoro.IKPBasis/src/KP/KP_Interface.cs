/*
 * Interface codes in which the hundreds part names the group (CAN 100, RS232 200, RS485 400,
 * Ethernet 500, virtual channels 600) and the remainder numbers the port. The MAX_ members name
 * the last port of each group. Service and ASUTP share 0, and Range and CAN share 100, so ToString
 * may print either name.
 */
namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    ///  Interfaces code IEC104 = 0x80( which is equal to 0x04(ITF_EMBEDDED) | 0x80(ITF_GROUP_ETHERNET))
    /// </summary>
    public enum KP_Interface
    {
        Service = 0,
        Range = 100,
        ASUTP = 0,
        CAN = 100,
        RS232 = 200,
        Optoport = 301,
        RS485 = 400,
        Ethernet = 500,
        VirtualChannel = 600,

        /// <summary>
        /// I41 = 41 divides by 100 to group 0, the same as Service.
        /// </summary>
        I41 = 41,

        CAN1 = 101,
        CAN2 = 102,
        /// <summary>
        /// MAX_CAN aliases CAN2 = 102, so MAX_CAN - CAN gives 2 CAN ports.
        /// </summary>
        MAX_CAN = CAN2,

        RS232_1 = 201,
        RS232_2 = 202,
        RS232_3 = 203,
        /// <summary>
        /// 203 - 200 gives 3 RS232 ports.
        /// </summary>
        MAX_RS232 = RS232_3,

        RS485_1 = 401,
        RS485_2 = 402,
        RS485_3 = 403,
        RS485_4 = 404,
        RS485_5 = 405,
        RS485_6 = 406,
        RS485_7 = 407,
        RS485_8 = 408,
        RS485_9 = 409,

        RS485_10 = 410,
        /// <summary>
        /// 410 - 400 gives 10 RS485 ports.
        /// </summary>
        MAX_RS485 = RS485_10,

        LAN1 = 501,
        LAN2 = 502,
        LAN3 = 503,
        LAN4 = 504,
        /// <summary>
        /// 504 - 500 gives 4 LAN ports.
        /// </summary>
        MAX_LAN = LAN4,

        VirtualChannel_1 = 601,
        VirtualChannel_2 = 602,
        VirtualChannel_3 = 603,
        VirtualChannel_4 = 604,
        VirtualChannel_5 = 605,
        VirtualChannel_6 = 606,
        VirtualChannel_7 = 607,
        VirtualChannel_8 = 608,
        /// <summary>
        /// From BINP onward, members continue in the 600 band past VirtualChannel_8, so a value
        /// above 600 is not always a virtual channel port.
        /// </summary>
        BINP = 609,
        BINP_8CH = 610,
        BRELE_28CH = 611,
        B_RS485 = 612,
        CAN_I41_2 = 613,
        COMBO_RS232_43 = 614,
        COMBO_RS232_43_1 = 615,
        COMBO_RS232_43_2 = 616,
        Can1_AO = 617,
        Can2_HITECH = 618,
        FastEthernet = 619,
        GE = 620,
        GroupIEC870RS = 621,
        HLEB_1 = 622,
        IEC104_CP20 = 623,
        IEC870ClientEthernet = 624,
        IL_LAN_FIRST = 625,
        InterfaceLAN10 = 628,
        InterfaceLAN11 = 629,
        InterfaceLAN21 = 630,
        KP_INTERFACE_IEC60870 = 633,
        KP_INTERFACE_SCADA_SERIAL = 634,
        KP_INTERFACE_SCADA_SERIAL_MD = 635,
        KP_INTERFACE_TCPUDP = 636,
        KP_NONE = 637,
        KP_Null = 638,
        KP_VIRT = 639,
        LAN = 640,
        LinkRS485 = 644,
        MNEMOFDR = 645,
        /// <summary>
        /// NONE, None, none, NoInterface and similar names are separate members with separate
        /// values, so a comparison must use the exact member.
        /// </summary>
        NONE = 646,
        No = 648,
        NoInterface = 649,
        Noknow = 650,
        None = 651,
        NotDefined = 652,
        PC_1U = 654,
        PC_2N = 655,
        RCOM_30220 = 657,
        RCOM_SLAVE = 658,
        RK47_CAN = 661,
        Server = 665,
        UDP = 666,
        UNKNOWN = 667,
        USMTUIRPComIB = 668,
        USMTUIRPEthernetIB = 669,
        Undefined = 670,
        Unknown = 671,
        none = 677,
        rsNone = 678,
        sserialm1 = 679,
        sserialm2 = 680,
        vfrum1 = 681,
        vfrum10 = 682,
        Логин_USPD = 683,
    }
}
