using System.ComponentModel;

namespace Melnoro.IKPBasis.ObjId
{
    /// <summary> Типы объектов дерева ТМ </summary>
    public enum EOType
    {
        /// <summary> Не определен </summary>
        [Description("?")]
        Any = -1,

        /// <summary> Сбор/Контроллер </summary>
        [Description("Сбор/Контроллер")]
        Sbor = 0,

        /// <summary> Прибор </summary>
        [Description("Прибор")]
        Meter = 1,

        /// <summary> Модуль УСО-01 </summary>
        [Description("Модуль УСО-01")]
        USO,

        /// <summary> ТС-субблок ЦП2.xx </summary>
        [Description("Модуль/Субблок ТС")]
        TS,

        /// <summary> ТУ-субблок ЦП2.xx </summary>
        [Description("Модуль/Субблок ТУ")]
        TU,

        /// <summary> ТИТ-субблок ЦП2.xx </summary>
        [Description("Модуль/Субблок ТИТ")]
        TIT,

        /// <summary> ТИ-субблок ЦП2.xx </summary>
        [Description("Субблок ТИИ2")]
        TII = 7,

        /// <summary> ТС3-субблок ЦП2.xx </summary>
        [Description("Субблок ТС3")]
        TS3,

        /// <summary> Ти-субблок ЦП2.xx </summary>
        [Description("Субблок ТИ")]
        TI,

        // The module types of the chart's step lines; values inferred: GetOType keeps the low
        // nibble of the module (0..15), and 10..15 are the free ones.
        Rb = 10,
        CPS,
        BU,
        RBUP,
        RD,
        gen,

        /// <summary> Ошибки и события </summary>
        [Description("Ошибки и события")]
        EventMod = 20,

        /// <summary> Состояние </summary>
        [Description("Состояние")]
        StateMod,

        /// <summary> Данные </summary>        
        [Description("Данные")]
        AnyData,

        /// <summary> Состояние ТС</summary>
        [Description("Состояние ТС")]
        StateTS,

        /// <summary> Состояние ТУ </summary>
        [Description("Состояние ТУ")]
        StateTU,

        /// <summary> Редактируемые св-ва КПР </summary>        
        [Description("Модификатор")]
        Modifier = 254,
        Analog = 255,
        EO_VIRTUAL = 262,
        MelnoroPar = 263,
        MelnoroSys = 264,
        None = 265,
        PU8 = 266,
        Pb = 267,
        SIT = 269,
        TelemetryMessage = 272,
        TelemetryStrings = 275,
        iv = 281,
        led = 282,
        ome = 283,
    };
}
