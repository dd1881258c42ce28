using System.ComponentModel;

namespace Melnoro.IKPBasis.ObjId
{
    /// <summary> Идентификаторы типов модулей МП-04.xx </summary>
    public enum EModule
    {
        /// <summary> Ничто </summary>
        [Description("Ничто")]
        None = 255,

        /// <summary> Модуль МП-04.xx </summary>
        [Description("Модуль МП-04.xx")]
        ModuleMP04 = 0,

        /// <summary> Модуль УСО-01 </summary>
        [Description("Модуль УСО-01")]
        ModuleUSO = 2,

        /// <summary> Модуль ТС-01 </summary>
        [Description("Модуль ТС-01")]
        ModuleTS = 3,

        /// <summary> Модуль ТУ-01 </summary>
        [Description("Модуль ТУ-01")]
        ModuleTU = 4,

        /// <summary> Модуль ТИТ-01 </summary>
        [Description("Модуль ТИТ-01")]
        ModuleTIT = 5,

        /// <summary> КПР-01М, используется только для идентификации в ProtocolParams </summary>
        [Description("КПР-01М")]
        KPR = 8,

        /// <summary> Задача ИУ </summary>
        [Description("Задача ИУ")]
        IED = 16,

        /// <summary> Центр ИУ (ModInputDTS); value inferred, free below 256 (TOI keeps the module in a byte) </summary>
        CenterIED = 17,

        /// <summary> Задача Учет ЭЭ </summary>
        [Description("Задача Учет ЭЭ")]
        Uchet = 32,

        /// <summary> СЭЭ </summary>
        [Description("СЭЭ")]
        CEE,

        /// <summary> Модуль CSF (определения ввода-вывода КПР, Meter.InputOutputs); value inferred </summary>
        CSF = 34,

        /// <summary> Входы "Сигнализации неисправности учета" и "Разрешение учета" модуля ТС-01 </summary>
        [Description("Вход ТС[24] УСПД-01")]
        UspdTS = 35,

        /// <summary> Входы ТИ1 и ТИ2 модуля ТИТ-01 </summary>
        [Description("Вход ТИИ[24] УСПД-01")]
        UspdTII = 39,

        /// <summary> Задача Теплоэнергетика </summary>
        [Description("Задача Теплоэнергетика")]
        TeploSbor = 48,

        /// <summary> Теплосчетчик в евободной нумерации </summary>
        [Description("Теплосчетчик")]
        HeatMeter,

        /// <summary> Алгоритмы </summary>
        [Description("Алгоритм")]
        Algorithm = 64,

        /// <summary> Субблок ЦП2.xx </summary>
        [Description("Субблок ЦП2.xx")]
        SubblocCP2 = 128,


        /// <summary> Субблок ТС2 </summary>
        [Description("Субблок ТС2")]
        SubblocTS2 = 131,

        /// <summary> Субблок ТУ </summary>
        [Description("Субблок ТУ")]
        SubblocTU,

        /// <summary> Субблок ТИТ </summary>
        [Description("Субблок ТИТ")]
        SubblocTIT,

        /// <summary> Субблок ТИИ2 </summary>
        [Description("Субблок ТИИ2")]
        SubblocTII2 = 135,

        /// <summary> Субблок ТС3</summary>
        [Description("Субблок ТС3")]
        SubblocTS3 = 136,

        /// <summary> Субблок ТИ</summary>
        [Description("Субблок ТИ")]
        SubblocTI = 137,


        /// <summary> Контроллер </summary>
        [Description("Контроллер")]
        Controller = 144,

        /// <summary> Спец. данные контроллера </summary>
        [Description("Спец. данные контроллера")]
        SpecData = 145,


        /// <summary> Канал ретрансляции </summary>
        [Description("Ретрансляция")]
        Repeater = 161,

        /// <summary> Конфигурирования </summary>
        [Description("Сервис конфигурирования")]
        Melnoro = 208  // Сервис конфигурирования
        ,
        /// <summary>
        /// From CurrentAccounting on: module names the code uses that the list lacked.
        /// </summary>
        CurrentAccounting = 260,
        DiscreteSignal = 262,
        GenericTI = 264,
        GenericTIT = 265,
        INPUT_OUTPUT = 267,
        INTERNAL = 268,
        IO_CENTER_BASE = 269,
        IO_CENTER_BASE_1016 = 270,
        KP_GLOBAL = 271,
        MD_CTS = 272,
        MD_MEW = 273,
        MD_SUD = 274,
        MFK43 = 275,
        MODULE_CONTROLLER = 276,
        MODULE_DIG_EXTENDED = 277,
        MODULE_DIG_IN = 278,
        OUTMSTREE1 = 279,
        PV = 281,
        RemoteControl = 283,
        ToProgBit = 305,
        _10X_Union = 309,
        _10X_Union_ARMArcFlashProtection_v1_3_1 = 310,
        cp56time2a = 311,
        module_8DI20DO = 313,
        module_acc = 314,
        module_cee = 315,
        module_dig = 317,
        module_lt = 318,
        module_mp = 320,
        module_sv = 321,
        module_svlevels = 322,
        module_tii = 323,
    }
}
