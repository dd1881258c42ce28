using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Melnoro.Dictionary;
using Melnoro.Features;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Attributes;
using Melnoro.Strings;
using Grid;
using Grid.Logic;

namespace Melnoro.Model.KP.Channels
{
    /// <summary>
    /// Создает Модем
    /// </summary>
    /// <remarks>
    /// <para>Свойства   </para>
    /// <para>Parent.ModemType - Модем</para>
    /// <para>RTSPause - RTS Пауза время б/у</para>
    /// <para>ModemResetTimeout - Время сброса раз ____ сек</para>
    /// <para>ModemResetPort - Пин (pin) reset модема на порту ___ (0-нет, 1-8,911) </para>
    /// <para>ModemResetDuration - Длительность сброса модема (с)</para>
    /// <para>ModemResetActivity - Уровень сигнала, чтобы включить модем (0-нет, 1-DTR, 2 -RTS, 3 - TxD, 4 -Break)</para>
    /// <para>ModemCommandFile - Command file (.mdm ext)</para>
    /// <para>ThreeWiredModem - Медленный трехпроводной модем на ____ бит/с</para>
    /// <para>TOPauseCycATA - В цикле ATA: тайм-аут  выключенного состояния (с)  -Т</para>
    /// <para>TOOffHookCycATA - В цикле ATA: тайм-аут включенного состояния (с)  -П</para>
    /// <para>TOAnswBegEnd - Ответ: тайм-аут после команды "Начальная и конечная последовательность" (с)</para>
    /// <para>TOWaitCarrier - Выход: тайм-аут перед увеличением контроля адаптера M2M модема (с)</para>
    /// <para>ExitOnFirstAnswer - Выйти при первом ответе, который может быть частью строки -</para>
    /// <para>Allow2BytedAnswer - Разрешить 2 байт результирующего кода - Max 255  </para>
    /// <para>NotResetFargo - Не сбрасывать при открытии Меркурий-230М(700),СПТ943 FarGo или СПТ960  </para>
    /// </remarks>
    public class Modem : Base
    {
        #region Properties & Fields
        public Dictionary<ModemType, List<string>> SelectModem { get; set; }
        #endregion Properties & Fields

        internal Modem(ChannelPU_RS channel, IObjectBase device)
            : base(channel, device)
        {
            // The cache starts empty and is filled on the first GetCommandList call.
            SelectModem = new Dictionary<ModemType, List<string>>();
        }

        #region PropertyDescriptor

        public ModemType ModemType
        {
            // These members assume the parent is a ChannelPU_RS. With any other parent, the cast
            // yields null and the call throws.
            get { return (Parent as ChannelPU_RS).ModemType; }
            set { (Parent as ChannelPU_RS).ModemType = value; }
        }

        public IPropertyBase ModemTypeProperty { get { return (Parent as ChannelPU_RS).ModemTypeProperty; } }
        /// <summary>
        /// RTS Пауза время б/у
        /// </summary>
        public IPropertyBase RTSPause { get { return Object[PropertyType.RTSPause]; } }
        /// <summary>
        /// Время сброса раз ____ сек
        /// </summary>
        public IPropertyBase ModemResetTimeout { get { return Object[PropertyType.ModemResetTimeout]; } }
        /// <summary>
        /// Пин (pin) reset модема на порту ___ (0-нет, 1-8,911) 
        /// </summary>
        public IPropertyBase ModemResetPort { get { return Object[PropertyType.NumberInput]; } }
        /// <summary>
        /// Длительность сброса модема (с)
        /// </summary>
        public IPropertyBase ModemResetDuration { get { return Object[PropertyType.TimeRetention]; } }
        /// <summary>
        /// Уровень сигнала, чтобы включить модем (0-нет, 1-DTR, 2 -RTS, 3 - TxD, 4 -Break)
        /// </summary>
        public IPropertyBase ModemResetActivity { get { return Object[PropertyType.ModemResetActivity]; } }
        /// <summary>
        /// Команда файла командд модема (.mdm ext)
        /// </summary>
        public IPropertyBase ModemCommandFile { get { return Object[PropertyType.ModemCommandFile]; } }
        /// <summary>
        /// Медленный трехпроводной модем на ____ бит/с
        /// </summary>
        public IPropertyBase ThreeWiredModem { get { return Object[PropertyType.ThreeWiredModem]; } }
        /// <summary>
        /// В цикле ATA: тайм-аут  выключенного состояния (с) | -Т
        /// </summary>
        public IPropertyBase TOPauseCycATA { get { return Object[PropertyType.TOPauseCycATA]; } }
        /// <summary>
        /// В цикле ATA: тайм-аут включенного состояния (с)  | -П
        /// </summary>
        public IPropertyBase TOOffHookCycATA { get { return Object[PropertyType.TOOffHookCycATA]; } }
        /// <summary>
        /// Ответ: тайм-аут после команды Начальная и конечная последовательность (с)
        /// </summary>
        public IPropertyBase TOAnswBegEnd { get { return Object[PropertyType.TOAnswBegEnd]; } }
        /// <summary>
        /// Выход: тайм-аут перед увеличением контроля адаптера M2M модема (с)
        /// </summary>
        public IPropertyBase TOWaitCarrier { get { return Object[PropertyType.TOWaitCarrier]; } }
        public IPropertyBase ExitOnFirstAnswer { get { return Object[PropertyType.ExitOnFirstAnswer]; } }
        public IPropertyBase Allow2BytedAnswer { get { return Object[PropertyType.Allow2BytedAnswer]; } }
        public IPropertyBase NotResetFargo { get { return Object[PropertyType.NotResetFargo]; } }
        #endregion PropertyDescriptor

        /// <summary>
        /// Обновление свойств на основании типа модема у канала
        /// </summary>
        public void Update()
        {
            ChannelPU_RS channel = Parent as ChannelPU_RS;
            if (channel == null)
                return;
            // The section number goes into the generic modem's file name. For example, section 2
            // gives CurrentModem_2.mdm.
            int nomSecktion = channel.NumberSection;
            
            switch (channel.ModemType)
            {
                // Nothing is written for Not_use, so the previous command file name stays stored.
                case ModemType.NoModem:
                    return;
                case ModemType.TransparentMode:
                    ModemCommandFile.Set("Transparent.mdm");
                    break;
                case ModemType.RadioLine:
                    ModemCommandFile.Set("RadioLine.mdm");
                    break;
                case ModemType.DedicatedLine:
                    ModemCommandFile.Set("DedicatedLine.mdm");
                    break;
                case ModemType.DialupLine:
                    ModemCommandFile.Set("DialupLine.mdm");
                    break;
                case ModemType.ZyXEL_U_336E:
                    ModemCommandFile.Set("ZyX336E.mdm");
                    break;
                case ModemType.GSP_Qualcomm1620:
                    ModemCommandFile.Set("GSP1620.mdm");
                    break;
                case ModemType.GPRS_Wavecom:
                    ModemCommandFile.Set("Wavecom.mdm");
                    break;
                case ModemType.UserSet:
                    ModemCommandFile.Set("CurrentModem_" + nomSecktion + ".mdm");
                    break;
                case ModemType.GPRS_FargoMaestro100:
                    ModemCommandFile.Set("fargom100.mdm");
                    break;
                default:
                    // An enum value added without a file name mapping fails here instead of
                    // silently keeping the old file.
                    throw new ArgumentOutOfRangeException(channel.ModemType.ToString());
            }
        }

        /// <summary>
        /// Получить список команд
        /// </summary>
        /// <param name="selectModem"></param>
        /// <param name="modemType"></param>
        /// <returns></returns>
        public IEnumerable<string> GetCommandList(Dictionary<ModemType, List<string>> selectModem, ModemType modemType)
        {
            // The first dictionary passed in is copied and cached. Later calls ignore their
            // argument, so a changed command set is not seen until the cache is replaced. A type
            // missing from the cache throws KeyNotFoundException.
            if(!SelectModem.Any())
                SelectModem = selectModem.ToDictionary(o => o.Key, o => o.Value);
            return SelectModem[modemType];
        }

        /// <summary>
        /// Получить строку с списком команд
        /// </summary>
        /// <param name="selectModem"></param>
        /// <param name="modemType"></param>
        /// <returns></returns>
        public string GetCommand(Dictionary<ModemType, List<string>> selectModem, ModemType modemType)
        {
            IEnumerable<string> Commands =  GetCommandList(selectModem, modemType);
            if (Commands == null)
                return null;
            // This returns null for a null or empty list, not an empty string.
            return GetString(Commands.ToList());
        }

        /// <summary>
        /// Получить строку из списка команд
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private string GetString(List<string> list)
        {
            string res = null;
            if (list == null)
                return res;
            foreach (string Command in list)
            {
                // Commands are joined with "\n". An empty first command leaves res empty, so the
                // next command is added without a leading separator; for example, "", "AT", "ATZ"
                // gives "AT\nATZ".
                res += !string.IsNullOrEmpty(res) ? "\n" + Command : Command;
            }
            return res;
        }
    }
}
