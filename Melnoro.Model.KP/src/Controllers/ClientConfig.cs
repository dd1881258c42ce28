namespace Melnoro.Model.KP.Controllers
{
    using System;
    using Grid;
    using IKPBasis.GSM;
    using Thread.Utils;

    /// <summary>
    /// Конфигурация клиента.
    /// </summary>
    public class ClientConfig
    {
        /// <summary>
        /// Инициализация конфигурации клиента.
        /// </summary>
        /// <param name="object"> Объект конфигурации. </param>
        public ClientConfig(IObjectBase @object)
        {
            this.Properties = new ClientConfigProperties(@object);
        }

        /// <summary>
        /// Gets or sets режим работы клиента.
        /// </summary>
        public ClientMode Mode
        {
            // Falls back to ClientMode.Client when the property holds no value.
            get { return this.Properties.Mode.Get(ClientMode.Client); }

            set
            {
                this.Properties.Mode.Set(value);
                // Every setter raises the same event with no property name, so subscribers must
                // re-read all values.
                this.SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        /// Gets or sets  IP адрес сервера.
        /// </summary>
        public string IPAddress
        {
            get { return this.Properties.IPAddress.Get(string.Empty); }

            set
            {
                this.Properties.IPAddress.Set(value);
                this.SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        /// Gets or sets  TCP/IP порт сервера.
        /// </summary>
        public uint TCPIPPort
        {
            // Port 0 is returned when no port is stored.
            get { return this.Properties.TCPIPPort.Get(0u); }

            set
            {
                this.Properties.TCPIPPort.Set(value);
                this.SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        /// Gets объект конфигурации.
        /// </summary>
        public IObjectBase ConfigObject
        {
            get
            {
                return this.Properties.ConfigObject;
            }
        }

        /// <summary>
        /// SetPropertiesChangedEvent.
        /// </summary>
        private void SetPropertiesChangedEvent()
        {
            // The check skips building the event call when there are no subscribers; the raise
            // itself takes the event field by reference.
            if (this.PropertiesChanged != null)
            {
                EventArgExtensions.Raise(EventArgs.Empty, this, ref this.PropertiesChanged);
            }
        }

        /// <summary>
        /// Параметры объекта конфигурации.
        /// </summary>
        public ClientConfigProperties Properties { get; private set; }

        /// <summary>
        /// Обработчик событий об изменении параметра объекта конфигурации.
        /// </summary>
        public event EventHandler PropertiesChanged;
    }
}
