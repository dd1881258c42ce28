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
    }
}
