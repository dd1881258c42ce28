using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grid;
using Melnoro.IKPBasis.Centers;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Interfaces.Config;
using Thread.Utils;


namespace Melnoro.Model.KP.Interfaces
{
    /// <summary>
    /// Базовый класс для интерфейсов RS
    /// </summary>
    public class InterfaceRS : InterfaceKP
    {
        #region vars

        /// <summary>
        /// The route string is a comma list whose first item may be the role key, e.g.
        /// "M,135374673,136415155".
        /// </summary>
        private const string MainInRouteMetersKey = "M";
        private const string ReserveInRouteMetersKey = "R";
        private const char RouteMetersDelimeter = ',';

        #endregion

        #region init

        /// <summary>
        /// Создать экземпляр класса <see cref="InterfaceRS"/>.
        /// </summary>
        /// <param name="controller">Родительский контроллер.</param>
        /// <param name="ident">Идентификатор.</param>
        internal InterfaceRS(Controller controller, KP_Interface ident)
            : base(controller, ident)
        {
            // Derived classes may replace this instance in their own constructors.
            TransparentMode = new TransparentInterfaceModeConfig(this);
        }

        #endregion

        /// <summary>
        /// Транспаратный режим интерфейса.
        /// </summary>
        public TransparentInterfaceModeConfig TransparentMode { get; protected set; }

        /// <summary>
        /// Значение внутреннего свойства в виде строки
        /// </summary>
        public string SerialPortSettings => DataBits.ToString() + Parity.ToStringParity() + StopBits.ToString();

        /// <summary>
        /// Четность.
        /// </summary>
        public RS_Parity Parity
        {
            get => ParityProperty.Get(RS_Parity.None);
            set
            {
                ParityProperty.Set(value);
                RaisePropertyChanged(nameof(Parity));
            }
        }

        /// <summary>
        /// Количество стоп-битов.
        /// </summary>
        public int StopBits
        {
            // Defaults to one stop bit when the property is unset.
            get => StopBitsProperty.Get(1); // 1 - RS_BITS_1
            set
            {
                StopBitsProperty.Set(value);
                RaisePropertyChanged(nameof(StopBits));
                RaisePropertyChanged(nameof(StopBitsProperty));
            }
        }

        /// <summary>
        /// Количество бит данных
        /// </summary>
        public int DataBits
        {
            // Defaults to eight data bits when the property is unset.
            get => DataBitsProperty.Get(8); // RS_DATABITS_8
            set
            {
                DataBitsProperty.Set(value);
                RaisePropertyChanged(nameof(DataBits));
            }
        }

        /// <summary>
        /// Скорость передачи данных.
        /// </summary>
        public IPropertyBase BaudRateProperty => Object[IPrId.RSBAUD_ID];

        /// <summary>
        /// Cвойство "Четность".
        /// </summary>
        public IPropertyBase ParityProperty => Object[IPrId.RPARITY_ID];

        /// <summary>
        /// Cвойство "Количество бит данных".
        /// </summary>
        public IPropertyBase DataBitsProperty => Object[IPrId.DATABITS_ID];

        /// <summary>
        /// Cвойство "Количество стоп-битов".
        /// </summary>
        public IPropertyBase StopBitsProperty => Object[IPrId.BITS_ID];

        #region ПК ТУ Маршрутизация

        /// <summary>
        /// Список серийных номеров ПУ в маршруте
        /// Пример: 
        /// M,135374673,136415155,R
        /// </summary>
        public string ListMeteringDevicesInRoute
        {
            get => ListMeteringDevicesInRouteProperty.Get(string.Empty);
            private set
            {
                ListMeteringDevicesInRouteProperty.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        /// Наличие флага, что в ListMeteringDevicesInRoute указано, что маршрут для ПУ по основному интерфейсу
        /// </summary>
        public bool IsMainInMetersRoute => GetCurrentMetersRouteKey() == MainInRouteMetersKey;

        /// <summary>
        /// Наличие флага, что в ListMeteringDevicesInRoute указано, что маршрут для ПУ по резервному интерфейсу
        /// </summary>
        public bool IsReserveInMetersRoute => GetCurrentMetersRouteKey() == ReserveInRouteMetersKey;

        /// <summary>
        /// Пометить интерфейс как головной для ПУ с флагом в ListMeteringDevicesInRoute
        /// Если ListMeteringDevicesInRoute не содержит ПУ, то ПУ не добавляются
        /// При условии, что на выбранный интерфейс УЖЕ назначен маршрут ("M" иди "R"), он переназначается на основной
        /// Все маршруты на выбранный вид маршрута будут убраны с других интерфейсов
        /// </summary>
        public void SetAsMainInMetersRoute()
        {
            ClearRoleInMetersRoute();

            // The stack reverses the order of the ids, then the key is pushed on top so it comes
            // first: "1,2" becomes "M,2,1". Role removal first guarantees that only one key is
            // present.
            var stack = new Stack<string>(ListMeteringDevicesInRoute.Split(RouteMetersDelimeter));
            stack.Push(MainInRouteMetersKey);
            // On an empty list Split yields one empty item, so the result is "M," with a trailing
            // delimiter; GetCurrentMetersRouteKey still reads it as M.
            ListMeteringDevicesInRoute = string.Join(RouteMetersDelimeter.ToString(), stack.ToArray());

            // Only other RS-485 interfaces holding the same role lose it, so at most one interface
            // keeps each role.
            ClearAnyRoutes(MainInRouteMetersKey);
        }

        /// <summary>
        /// Пометить интерфейс как головной для ПУ с флагом в ListMeteringDevicesInRoute
        /// Если ListMeteringDevicesInRoute не содержит ПУ, то ПУ не добавляются
        /// При условии, что на выбранный интерфейс УЖЕ назначен маршрут ("M" иди "R"), он переназначается на резервный
        /// Все маршруты на выбранный вид маршрута будут убраны с других интерфейсов
        /// </summary>
        public void SetAsReserveInMetersRoute()
        {
            ClearRoleInMetersRoute();

            // The same reordering applies as in SetAsMainInMetersRoute.
            var stack = new Stack<string>(ListMeteringDevicesInRoute.Split(RouteMetersDelimeter));
            stack.Push(ReserveInRouteMetersKey);
            ListMeteringDevicesInRoute = string.Join(RouteMetersDelimeter.ToString(), stack.ToArray());

            ClearAnyRoutes(ReserveInRouteMetersKey);
        }

        /// <summary>
        /// Получить идентификаторы счетчиков в маршруте
        /// </summary>
        /// <returns></returns>
        public IEnumerable<int> GetMetersIDsInRoute()
        {
            var ids = new List<int>();
            // Non-numeric items, including the role key and empty entries, are skipped by the
            // parse below; the returned ids come out in reverse order.
            var idsStrings = new Stack<string>(ListMeteringDevicesInRoute.Split(RouteMetersDelimeter));
            if (idsStrings.IsNullOrEmpty())
                return ids;

            foreach (var idString in idsStrings)
            {
                int id;
                if (!Int32.TryParse(idString.Trim(), out id))
                    continue;
                ids.Add(id);
            }

            return ids;
        }

        /// <summary>
        /// Добавить счетчики в маршрут к списку допустимых
        /// </summary>
        /// <param name="ceeIds"></param>
        public void AddMetersIDsInRoute(params int[] ceeIds)
        {
            // The current role is read before the list is rewritten, so adding ids keeps the M/R
            // marker at the front.
            string meterInRoute = GetCurrentMetersRouteKey();

            var sb = new StringBuilder();
            // With no role and some ids, the result starts with a comma, e.g. ",5,6"; the previous
            // ids are replaced, not appended to.
            if (!String.IsNullOrWhiteSpace(meterInRoute))
                sb.Append(meterInRoute);

            if (!ceeIds.IsNullOrEmpty())
            {
                sb.Append(RouteMetersDelimeter);
                sb.Append(String.Join(RouteMetersDelimeter.ToString(), ceeIds));
            }
            else if (sb.Length > 0)
                sb.Append(RouteMetersDelimeter);

            ListMeteringDevicesInRoute = sb.ToString();
        }

        /// <summary>
        /// Очистить маршрут ПУ
        /// </summary>
        public void ClearMetersRoute()
        {
            ListMeteringDevicesInRoute = String.Empty;
        }

        /// <summary>
        /// Очистить метку маршрута у интерфейса
        /// </summary>
        internal void ClearRoleInMetersRoute()
        {
            var ids = ListMeteringDevicesInRoute.Split(RouteMetersDelimeter);
            var p = new List<string>();
            // Keeps only numeric items, so both the role key and any garbage are dropped.
            for (int i = 0; i < ids.Count(); i++)
            {
                string idString = ids[i].Trim();
                int id = 0;
                if (Int32.TryParse(idString, out id))
                    p.Add(idString);
            }

            ListMeteringDevicesInRoute = p.IsNullOrEmpty()
                ? String.Empty
                : String.Join(RouteMetersDelimeter.ToString(), p.ToArray());
        }

        private string GetCurrentMetersRouteKey()
        {
            // A key with no following delimiter (a bare "M") is not recognised as a role.
            string key = ListMeteringDevicesInRoute.Trim();
            int delimeterIndex = key.IndexOf(RouteMetersDelimeter);
            if (delimeterIndex == -1 || String.IsNullOrWhiteSpace(key))
                return String.Empty;

            key = key.Substring(0, delimeterIndex)
                .Trim();

            if ((key != MainInRouteMetersKey) && (key != ReserveInRouteMetersKey))
                return String.Empty;
            return key;
        }

        private void ClearAnyRoutes(string FileterRouteKey)
        {
            if (Controller == null)
                return;

            // Only RS-485 interfaces are scanned; RS-232 roles on other interfaces are left
            // untouched.
            var interfaceRS485 = Controller.Interfaces<InterfaceRS485>()
                .Where(i => i != this);
            if (interfaceRS485 == null)
                return;

            // An empty filter clears the roles on every other RS-485 interface.
            bool filterRouteKeyEmpty = String.IsNullOrWhiteSpace(FileterRouteKey);
            foreach (var rs485 in interfaceRS485)
            {
                if (filterRouteKeyEmpty || rs485.GetCurrentMetersRouteKey() == FileterRouteKey)
                    rs485.ClearRoleInMetersRoute();
            }
        }

        /// <summary>
        /// Параметр ADS. Описывает какие ПУ на существующем интерфейсе отмеченные значением константы InPxPropertyIDs.InRoute_ID непосредственно доступны для КП.
        /// </summary>
        public IPropertyBase ListMeteringDevicesInRouteProperty => Object[IPrId.InRoute_ID];

        #endregion
    }
}
