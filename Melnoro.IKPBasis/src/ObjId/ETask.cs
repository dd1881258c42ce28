using System.ComponentModel;

namespace Melnoro.IKPBasis.ObjId
{
    /// <summary>
    ///     Идентификаторы задач
    /// </summary>
    public enum ETask
    {
        /// <summary>
        ///    Нечто
        /// </summary>
        [Description("Нечто")]
        Any = -1,

        /// <summary>
        ///    Модули МП
        /// </summary>
        [Description("Модули МП")]
        Module = 0,

        /// <summary>
        /// ИУ и БМРЗ
        /// </summary>
        [Description("ИУ и БМРЗ")]
        IED,

        /// <summary> Учет ЭЭ </summary>
        [Description("Учет ЭЭ")]
        CEE,

        /// <summary> Теплоэнергетика </summary>
        [Description("Теплоэнергетика")]
        Teplo,

        /// <summary> Обработчик </summary>        
        [Description("Обработчик")]
        PrData,

        /// <summary> Субблоки ЦП2 </summary>
        [Description("Субблоки ЦП2")]
        Subbloc = 8,

        /// <summary> Сервер msgdt </summary>        
        [Description("Сервер msgdt")]
        Msgdt,

        /// <summary> Ретрансляция </summary>
        [Description("Ретрансляция")]
        Trdt,

        /// <summary> ИУ-Учет </summary>
        [Description("ИУ-Учет")]
        IED_Account,

        /// <summary> ИУ-Теплоэнергетика </summary>
        [Description("ИУ-Теплоэнергетика")]
        IED_Teplo,

        /// <summary> Конфигурирования </summary>
        [Description("Сервис конфигурирования")]
        Melnoro, // Сервис конфигурирования
        BAD = 14,
        DT = 15,
        IU = 16,
        RTU_OLD = 17,
        TaskAccount = 18,
        TaskDiagServer = 19,
        TaskIU = 20,
        };
}
