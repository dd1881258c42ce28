namespace Melnoro.Model.KP.Controllers
{
    using Grid;

    /// <summary>
    /// Параметры объекта конфигурации клиента.
    /// </summary>
    public class ClientConfigProperties
    {
        /// <summary>
        /// Инициализация класса параметров объекта.
        /// </summary>
        /// <param name="object"> Объект конфигурации. </param>
        public ClientConfigProperties(IObjectBase @object)
        {
            // The object may be null; every property getter then returns null through the
            // null-conditional access.
            this._clientObject = @object;
        }

        /// <summary>
        /// Gets объект параметра, задающий IP адрес сервера.
        /// </summary>
        public IPropertyBase IPAddress
        {
            get
            {
                // Null when there is no configuration object; ClientConfig calls Get on this
                // result with no null check.
                return this._clientObject?[PropertyType.kp_ipaddress];
            }
        }

        /// <summary>
        /// Gets объект параметра, задающий TCIP/IP порт.
        /// </summary>
        public IPropertyBase TCPIPPort
        {
            get
            {
                return this._clientObject?[PropertyType.sp_ipport];
            }
        }

        /// <summary>
        /// Gets объект параметра, задающий режим работы клиента.
        /// </summary>
        public IPropertyBase Mode
        {
            get
            {
                return this._clientObject?[PropertyType.mode_client];
            }
        }

        /// <summary>
        /// Gets объект конфигурации клиента.
        /// </summary>
        public IObjectBase ConfigObject
        {
            get
            {
                return this._clientObject;
            }
        }

        #region Fields

        private readonly IObjectBase _clientObject; // Объект конфигурации клиента.

        #endregion
    }
}
