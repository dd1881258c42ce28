using System;
using Grid;
using Melnoro.Model.KP.Channels;
using Grid.Logic;

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Описывает локальный или удаленный сервер, содержащий набор контроллеров КП.
    /// </summary>
    public class Server : Device
    {
        /// <summary>
        /// Wraps an existing device object under the given controller; the host is kept in that
        /// object's Param1 property.
        /// </summary>
        internal Server(Controller controller, IObjectBase device)
            : base(controller, device)
        {
        }

        /// <summary>
        /// Адрес хоста, по которому находится сервер КП.
        /// </summary>
        public string Host {
            get { return Object.Get<string>(PropertyType.Param1, "0.0.0.0"); }
            set
            {
                Object.Set(PropertyType.Param1, value);
                RaisePropertyChanged("Host");
            }
        }
    }
}
