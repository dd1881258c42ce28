/*
 * Helper for the IU task that finds the controller's devices and meter agents supporting IU,
 * creates meter agents from templates and hands out new meter identifiers. Each identifier search
 * starts after the last one issued. That value is kept in the controller's MaxIdCounterIU
 * property, whose definition also sets the upper limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.KP.Task.IU
{
    /// <summary>
    /// Помощник задачи "ИУ-ПУ8"
    /// </summary>
    public class TaskIU : HelperTasks
    {
        #region Константы
        /// <summary>
        /// Upper identifier limit used when the controller has no MaxIdCounterIU property.
        /// </summary>
        private const int LimitIU = 200;
        #endregion

        public IEnumerable<AgentMeter> AllMeters()
        {
            return Controller.Agents<AgentMeter>().Where(a => IsDeviceIU(a.Device));
        }

        public IEnumerable<Device> AllDevices()
        {
            return Controller.devices.Where(IsDeviceIU);
        }

        public bool IsDeviceIU(Device device)
        {
            return device.SupportIU();
        }

        public AgentDevice AddMeterByTemplateDevice(IObjectBase template, bool useAccounting, KP_Interface iface = KP_Interface.rsNone)
        {
            return CreateAgentDevice(iface, template, useAccounting, Controller.EquipmentSetObject(), template?.Definition);
        }

        public AgentMeter MeterByTemplateCsvAndIdIed(string templateCsv, int idIed)
        {
            return AllMeters().FirstOrDefault(a => a.IsTemplateIu(templateCsv) && a.ID_IED == idIed);
        }

        #region Автоматическое определение свободного идентификатора
        /// <summary>
        /// Формирует новый номер
        /// </summary>
        /// <param name="meterIDs"> Список используемых ID</param>
        /// <param name="beginId"> Начало диапозона</param>
        /// <param name="maxId"> Максимальный ID в диапазоне</param>
        /// <param name="limitMaxID"> Предел максимального значения</param>
        /// <returns></returns>
        private int NewID(IList<int> meterIDs, int beginId, int maxId, int limitMaxID)
        {
            // Searches upward from maxId + 1, wrapping to beginId past the limit: with used
            // {1,2,3,5}, maxId 5 and limit 5, the candidates run 1, 2, 3, 4 and 4 is returned.
            var id = maxId + 1;
            var k = 0;
            while (k < limitMaxID)
            {
                if (id < beginId || id > limitMaxID) // Уход от переполнения
                    id = beginId;
                if (!meterIDs.Contains(id))
                    return id;
                k++;
                id++;
            }

            // When all limitMaxID candidates are taken, it returns maxId + 1 if that is within the
            // limit, otherwise beginId, without checking the list again.
            id = maxId + 1;
            if (id <= limitMaxID) return id;

            return beginId;
        }

        public int NewID(IList<int> meterIDs)
        {
            var result = NewID(meterIDs, 1, MaxID, LimitMaxID());
            // Stores the result so the next search starts after it.
            MaxID = result;
            return result;
        }

        private int MaxID
        {
            get { return MaxIdCounterIU.Get(1); }
            set { MaxIdCounterIU.Set(value); }
        }

        public int LimitMaxID()
        {
            var maxIdCounter = MaxIdCounterIU;
            // The counter property's definition MaxValue serves as the limit.
            return maxIdCounter == null ? LimitIU : Convert.ToInt32(maxIdCounter.Definition.MaxValue);
        }

        private IPropertyBase MaxIdCounterIU
        {
            get { return Controller.Object[PropertyType.MaxIdCounterIU]; }
        }
        #endregion
    }
}
