using System.ComponentModel;

namespace Melnoro.IKPBasis.ObjId.Linux
{
    /// <summary>
    /// Values are not declared in numeric order; IoaKpr is 8 and Algorithm is 11, and the set
    /// covers 0..11.
    /// </summary>
    public enum module_t
    {
        /// <summary> Внутренние адреса </summary>
        [Description("Внутренние адреса HardAddr")]
        HardAddr = 0,

        /// <summary> Адрес МЭК101/104 </summary>
        [Description("Адрес МЭК101/104")]
        IoaIec = 1,

        /// <summary> Внутренние адреса </summary>
        [Description("Внутренние адреса IoaKpr")]
        IoaKpr = 8,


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

        /// <summary>Модуль МП-04.xx</summary>
        [Description("Модуль МП-04.xx")]        
        ModuleMP04 = 6,

        /// <summary> Обработчик данных </summary>
        [Description("Обработчик данных")]
        Algorithm = 11,

        /// <summary> Задача ИУ </summary>
        [Description("Задача ИУ")]
        IED = 7,

        /// <summary> СЭЭ </summary>
        [Description("СЭЭ")]
        CEE = 9,

        /// <summary> Задача Учет ЭЭ </summary>        
        [Description("Задача Учет ЭЭ")]
        Uchet = 10,
    }
}
