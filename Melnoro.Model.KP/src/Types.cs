using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Константы значений свойств модели, под которыми их сравнивают файлы конфигурации (godbless.ini, netstart).
    /// </summary>
    public static class Types
    {
        /// <summary> Тип замещающей станции канала ОМ (ChannelPU_OM.TypeStation) </summary>
        public static class ClientServerTypes
        {
            /// <summary> Не замещающая станция (значение по умолчанию свойства) </summary>
            public const int None = 0;
        }

        /// <summary> Задача в Первичной станции канала ОМ (ChannelPU_OM.PrimaryTaskName) </summary>
        public static class ChannelTask
        {
            /// <summary> Оперативная методология (значение по умолчанию свойства): процессы svcon и trm </summary>
            public const int OperativeMethodology = 1;
            /// <summary> Тренажер: процесс trdt </summary>
            public const int Teletraining = 2;
        }

        /// <summary> Модификации контроллера по их числовому коду (KP_Modif) </summary>
        public static class KPTypeModel
        {
            /// <summary> Код модификации 400 </summary>
            public const KP_Modif KP400 = KP_Modif.MP_04_00;
            /// <summary> Код модификации 450 </summary>
            public const KP_Modif KP450 = (KP_Modif)450;
        }
    }
}
