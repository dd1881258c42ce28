using System;
using System.Collections.Generic;
using lib60870;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Services.IEC60870;
using CommonServiceLocator;

namespace Melnoro.Model.Services.IEC60870
{
    /// <summary>
    /// Класс выполняет запись ТУ на устройство (в лучшем случае должен быть на IecMasterService, но так выполняется быстрее и бесшовнее)
    /// </summary>
    public class TUWriter : ControllerIECServiceBase
    {
        /// <summary>
        /// Address of the telecontrol object that will be written. It is used as the key of the
        /// parameter set.
        /// </summary>
        private uint _addressTU;
        private bool _valueTU;

        #region Конструктор
        /// <summary>
        /// Конструктор класса TUWriter
        /// </summary>
        /// <param name="controllerAgent">ControllerAgent, с которым работает служба</param>
        /// <param name="address">Адрес ТУ, который необходимо записать</param>
        /// <param name="value">Значение ТУ, которое необходимо записать</param>
        /// <param name="services">Сервисы доступные для службы</param>
        /// <param name="stagesCount">Колличество этапов необходимое для выполнения</param>
        /// <param name="hotReserveType">Горячий резерв, с которым работает служба</param>
        public TUWriter(AgentController controllerAgent, uint address, bool value, IServiceLocator services, int stagesCount, KP_HotReserveType hotReserveType = KP_HotReserveType.MainController)
            : base(controllerAgent, services, stagesCount, hotReserveType)
        {
            _addressTU = address;
            _valueTU = value;
        }
        #endregion Конструктор

        #region ServiceBase
        /// <summary>
        /// Запуск действий, в ходе которых запускается таймер Timeout для действий службы
        /// </summary>
        public override void Run()
        {
            base.Run();

            // The address and value are shown in the state so a failed run can be traced to the
            // exact command.
            State = String.Format("Запись ТУ для {0} = {1}", _addressTU, _valueTU);

            var ret = false;

            try
            {
                ret = WritedTU();
            }
            finally 
            {
                // Completion is reported in finally, so the caller is notified even if WritedTU
                // throws. A stop request turns even a successful write into a failure.
                NotifyComplete(!IsStopRequested() && ret);
                // Disconnect runs after notification on every path, including when the connection
                // was never opened.
                Disconnect();
            }
        }
        #endregion ServiceBase

        #region Методы
        /// <summary>
        /// Пишет ТУ на устройство
        /// </summary>
        /// <returns>Результат исполнения записи ТУ, true - удача, false - не удача</returns>
        private bool WritedTU()
        {
            // If the connection cannot be opened, nothing is written and the run reports failure.
            if (!TryConnect(false))
                return false;

            var parameters = new Dictionary<int, ParamVariant>();

            var param = new ParamVariant();
            param.SetValue(_valueTU);
            // The unsigned address is cast to int, so addresses above int.MaxValue become negative
            // keys in an unchecked context.
            parameters.Add((int)_addressTU, param);

            if (!IECConnectionService.WriteParametersSafety(GetConnection(), parameters, GetCancellationToken(), 2))
            {
                HandleErrorWithConnection(String.Format("{0} {1}", "Не удалось произвести телеуправление на устройстве", FullAgentName), true);
                return false;
            }

            // A stop that arrives after a successful write still makes the run report failure.
            if (IsStopRequestedNotify())
                return false;

            return true;
        }
        #endregion Методы
    }
}
