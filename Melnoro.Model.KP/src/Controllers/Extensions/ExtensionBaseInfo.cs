namespace Melnoro.Model.KP.Controllers.Extensions
{
    using Melnoro.IKPBasis.KP;
    using Melnoro.Model.KP.Controllers;

    /// <summary>
    /// Класс расширения базовой информации
    /// </summary>
    public static class ExtensionBaseInfo
    {
        /// <summary>
        /// Размерность сетки таблице адресации контролера
        /// </summary>
        /// <returns>Размерность</returns>
        public static int ControllerAddressGridDimension()
        {
            // This is a fixed grid size of 32, independent of the controller.
            return 32;
        }

        /// <summary>
        /// Проверка на установку ПО Линукс QNX 1.4
        /// </summary>
        /// <param name="kp">Контроллер</param>
        /// <returns>Значение истинности</returns>
        public static bool IsNewQnxVersion14(this Controller kp)
        {
            // A null controller returns false rather than throwing.
            return kp != null && kp.SoftwareType == KP_Software.Version_14xx;
        }

        /// <summary>
        /// Получение числа кадров телесигнализации контроллера.
        /// </summary>
        /// <param name="kp">Контроллер</param>
        /// <returns>Число кадров телесигнализации.</returns>
        public static int MaxTS(this Controller kp)
        {
            // The type checks run in order: KPR gives 8, MP or USPD gives 2, CP gives 3, and any
            // other type gives 0.
            if (kp.IsKPRControllerType())
            {
                return 8;
            }

            if (kp.IsMPControllerType() || kp.IsUSPDControllerType())
            {
                return 2;
            }

            if (kp.IsCPControllerType())
            {
                return 3;
            }

            return 0;
        }

        public static int MaxChannels(this Controller kp)
        {
            // The QNX check comes first, so a unit on QNX gets 6 or 8 channels whatever its
            // controller type.
            if (kp.OnQNX())
            {
                if (!kp.IsNewQnxVersion14())
                {
                    return 6;
                }

                return 8;
            }

            if (kp.IsKPRControllerType())
            {
                return 8;
            }

            if (kp.IsMPControllerType())
            {
                return 8;
            }
            // Types not listed above report 0 channels.
            return 0;
        }
    }
}
