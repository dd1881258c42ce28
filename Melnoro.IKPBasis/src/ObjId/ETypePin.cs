using System.ComponentModel;

namespace Melnoro.IKPBasis.ObjId
{
    /// <summary>Типы контактов объектов дерева Melnoro</summary>
    public enum ETypePin
    {
        /// <summary>Не определен</summary>
        [Description("Любые данные")]
        Any = 0,

        /// <summary>Команада управления</summary>        
        [Description("Команда управления")]
        CmdBool = 104,


        /// <summary>Ошибка ТМ</summary>
        [Description("Ошибка ТМ")]
        FailTM = 200,

        /// <summary>Код события ТМ</summary>
        [Description("Код события ТМ")]
        EventTM,

        /// <summary>Вход ДТС</summary>
        [Description("Вход ДТС")]
        InputDTS,

        /// <summary>Вход ТС</summary>
        [Description("Вход ТС")]
        InputTS,

        /// <summary>Вход ТС3</summary>
        [Description("Вход ТС3")]
        InputTS3,

        /// <summary>Состояние входа ТС</summary>
        [Description("Состояние входа ТС")]        
        StateTS,

        /// <summary>Вход ТИТ</summary>
        [Description("Вход ТИТ")]
        InputTIT,

        /// <summary>Вход ТИ</summary>
        [Description("Вход ТИ")]
        InputTI,

        /// <summary>Вход ТИИ</summary>
        [Description("Вход ТИИ")]
        InputTII,

        /// <summary>Выход ДТУ</summary>
        [Description("Выход ДТУ")]
        OutputDTU,

        /// <summary>Выход ТУ</summary>
        [Description("Выход ТУ")]
        OutputTU,

        /// <summary>Состояние выхода ТУ</summary>
        [Description("Состояние выхода ТУ")]        
        StateOutTU,

        /// <summary>Состояние входа ТУ</summary>
        [Description("Состояние входа ТУ")]        
        StateInTU,
        Ai = 213,
        Ao = 214,
        CmdTU = 215,
        DIGIT = 216,
        DTU = 217,
        Di = 218,
        Di2 = 219,
        Different = 220,
        Dio = 221,
        Do = 222,
        Eero = 223,
        Hierarchy10Wu = 224,
        Le = 225,
        NumberInputZeroAnalog = 226,
        NumberInputZeroDiscretInTS2 = 227,
        NumberInputZeroDiscretInTS3 = 228,
        NumberInputZeroOutputTU = 229,
        NumberInputZeroSourceDTU = 230,
        NumberInputZeroStateTU = 231,
        Out = 232,
        PinState = 233,
        Pinnum = 234,
        SP = 235,
        Se = 236,
        State = 237,
        TI = 238,
        TII = 239,
        TIT = 240,
        TITt = 241,
        TS = 242,
        TU = 243,
        TUstate = 244,
        VirtualStateMeter = 245,
        Vpo = 246,
        Vs = 247,
        Zdu = 248,
        /// <summary>Состояние ИУ (IuState); value inferred, free below 256 (TOI keeps the pin type in a byte)</summary>
        IuState = 249,
    }
}
