namespace Melnoro.Model.KP.Controllers.Extensions
{
    using System.Collections.Generic;
    using System.Linq;
    using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;
    using Melnoro.IKPBasis.KP;
    using Melnoro.Model.KP.Channels;
    using Melnoro.Model.KP.Controllers;
    using Melnoro.Model.KP.Controllers.Addressing;

    /// <summary>
    /// Класс расширений таблиц адресации КП
    /// </summary>
    public static class ExtensionsAddressing
    {
        /// <summary>
        /// Получить массив активных таблиц контроллера
        /// </summary>
        /// <param name="controller">Контроллер</param>
        /// <returns>Массив активных таблиц.</returns>
        public static IEnumerable<TableAddressing> GetActiveAddressingTables(this Controller controller)
        {
            var tables = new List<TableAddressing>();
            // A null controller, null addressing, or no tables all give an empty list, never null.
            if (controller == null || controller.Addressing == null || controller.Addressing.Tables.IsNullOrEmpty())
            {
                return tables;
            }

            foreach (var table in controller.Addressing.Tables)
            {
                // A table counts as active when at least one center channel has an
                // AddressingTypeValue equal to the table's identifier. A table listed twice is
                // added twice.
                if (controller.Channels.Centers.Any(ch => ch.AddressingTypeValue == table.Identifier))
                {
                    tables.Add(table);
                }
            }

            return tables;
        }

        /// <summary>
        /// Получение идентификатора таблицы распределения канала по умолчанию.
        /// </summary>
        /// <param name="channel">Объект канала.</param>
        /// <param name="defaultValue">Идентификатор таблицы по умолчанию в случае если определение невозможно</param>
        /// <returns>Идентификатор таблицы распределения канала</returns>
        public static int GetDefaultAddressingTableID(this ChannelPU channel, int defaultValue = -1)
        {
            // This returns defaultValue when the channel is null, its parent is not a Controller,
            // or the controller is not on Linux.
            if (channel == null || (channel.Parent as Controller) == null || !((Controller)channel.Parent).OnLinux())
            {
                return defaultValue;
            }

            // On Linux, only a Radio1TT channel maps to Table3. All other channel types fall back
            // to defaultValue.
            if (channel.TypeChannel == ProtocolChannelCommon.Radio1TT)
            {
                return (int)KP_AddresingTable.Pyramid;
            }

            return defaultValue;
        }

        /// <summary>
        /// Получение доступны таблиц распределения каналов по умолчанию.
        /// </summary>
        /// <param name="controller">Контроллер.</param>
        /// <returns>Массив - доступных таблиц.</returns>
        public static IEnumerable<KP_AddresingTable> GetAvailableDefaultAddressingTables(this Controller controller)
        {
            // KPR and MP controllers share Table3 and Table4 but differ in their first table.
            // Other controller types get an empty list.
            var tables = new List<KP_AddresingTable>();
            if (controller.IsKPRControllerType())
            {
                tables.Add(KP_AddresingTable.KPR);
                tables.Add(KP_AddresingTable.Pyramid);
                tables.Add(KP_AddresingTable.Energosphere);
            }
            else if (controller.IsMPControllerType())
            {
                tables.Add(KP_AddresingTable.USPD);
                tables.Add(KP_AddresingTable.Pyramid);
                tables.Add(KP_AddresingTable.Energosphere);
            }

            return tables;
        }
        
        /// <summary>
        /// Получение активных таблиц распределения каналов по умолчанию.
        /// </summary>
        /// <param name="controller">Контроллер.</param>
        /// <param name="onlyActive">Искать только по активным таблицам - таблицам, к которым привязаны каналы.</param>
        /// <returns>Массив - активных таблиц.</returns>
        public static IEnumerable<KP_AddresingTable> GetDefaultAddressingTables(this Controller controller, bool onlyActive = true)
        {
            var tables = new List<KP_AddresingTable>();
            // A null controller gives an empty list rather than throwing.
            if (controller == null)
            {
                return tables;
            }

            var availableTables = GetAvailableDefaultAddressingTables(controller);
            if (availableTables.IsNullOrEmpty())
            {
                return tables;
            }

            // With onlyActive false, the full available list is returned without checking
            // channels.
            if (!onlyActive)
            {
                return availableTables;
            }

            foreach (var tableId in availableTables)
            {
                // A table is kept only if some center channel's AddressingTypeValue equals the
                // table's numeric value.
                if (controller.Channels.Centers.Any(ch => ch.AddressingTypeValue == (int)tableId))
                {
                    tables.Add(tableId);
                }
            }

            return tables;
        }
    }
}
