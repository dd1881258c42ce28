namespace Melnoro.Model.KP.Objects
{
    using Dictionary;
    using IKPBasis;
    using IKPBasis.KP;
    using Objects.Properties;
    using System;

    /// <summary>
    /// DEPRECATED Использовать только для чтения(ссылки на параметры, названия), так как нет внешней логики, которая ставит в кролик
    /// </summary>
    [Obsolete]
    public class AgentControllerIEC_OLD : AgentController
    {
        /// <summary>
        /// Создать экземпляр класса <see cref="AgentControllerIEC_OLD"/>.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="agent"></param>
        internal AgentControllerIEC_OLD(ChannelServer channel, Grid.IObjectBase agent)
            : base(channel, agent)
        {
        }

        /// <summary>
        /// Адрес подключения.
        /// </summary>
        public Parameter Host => GetParameter(ParameterStandard.Host);

        /// <summary>
        ///  MAC-адрес.
        /// </summary>
        public Parameter MACAddress => GetParameter(ParameterStandard.MAC_Address);


        /// <summary>
        ///  Адрес комуникационного устройства.
        /// </summary>
        public Parameter AddressIEC => GetParameter(ParameterStandard.AddressIEC);
    }
}
