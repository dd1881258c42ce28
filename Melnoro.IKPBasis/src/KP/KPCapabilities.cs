/*
 * Enumerates the controller capability flags, derives the default set for a device and software
 * pair, combines every flag into a full mask and turns a mask into readable names.
 * GetFullCapabilities and GetListCapabilities both walk the list from GetAll_Capabilities.
 * KPCapabilityChangedEventArg carries a single flag together with a boolean for event handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.IKPBasis.KP
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using CommonExtensions.EnumerableExtensions;

    // перечисление характестик проекта
    public static class KPCapabilitiesExtensions
    {
        /// <summary>
        /// перечисление всех доступных приложений
        /// </summary>
        public static IEnumerable<KP_Capabilities> GetAll_Capabilities()
        {
            // Enum.GetValues lists members in order of their binary value; Distinct removes
            // members that share a numeric value.
            return Enum.GetValues(typeof(KP_Capabilities)).Cast<KP_Capabilities>().ToList().Distinct();
        }

        /// <summary>
        /// Получить приложения по умолчанию в соответствии с устройством и ПО
        /// </summary>
        public static KP_Capabilities GetDefaultCapabilities(KP_Modif typeDevice, KP_Software software)
        {
            // Only devices in the MP group get anything other than None.
            if (typeDevice.Group() == KP_Group.MP) // на данный момент все ограничения касаются только МП
            {
                // This software version gets the nine flags listed below.
                if (software == KP_Software.Version_2xx_3xx_15xx)
                {
                    return KP_Capabilities.RADIO_CLOCK_AND_PRIORITY |  // поддержка РЧ и приоритетов
                           KP_Capabilities.ADDRESSING_TABLE         |  // поддержка табл. адресации
                           KP_Capabilities.UPD_ST                   | // обновление с контролем статуса
                           KP_Capabilities.CONFIG_JSON              | // файл конфигурации config.json
                           KP_Capabilities.TRANSFIL_IEC_V2          | // канал связи с протоколом 60870 (реализована работа с секциями)
                           KP_Capabilities.OID_V2                   | // переработанный OID v2 вместимый в uint32
                           KP_Capabilities.EVN_IVKE                 | // события резервного питания, клеммной крышки, дверки шкафа
                           KP_Capabilities.TIMEZONE_OFFSET          | // смещение часового пояса у 101/104 канала
                           KP_Capabilities.HOT_STANDBY; // горячий резерв
                }

                // MP devices on any other software get hot standby only.
                return KP_Capabilities.HOT_STANDBY; // горячий резерв
            }


            // Every non-MP device gets no capabilities.
            return KP_Capabilities.None;
        }

        public static KP_Capabilities GetFullCapabilities()
        {
            // The loop ORs every defined flag together; with members 1, 2 and 4 the result would
            // be 7.
            var res = KP_Capabilities.None;
            
            var all = GetAll_Capabilities();
            if (!all.IsNullOrEmpty())
            {
                foreach (var capability in all)
                {
                    res |= capability;
                }
            }
            return res;
        }
        
        /// <summary>
        /// Display names used by GetListCapabilities; a member without an entry here never appears
        /// in that list.
        /// </summary>
        private static readonly Dictionary<KP_Capabilities, string> CapabilityNames = new Dictionary<KP_Capabilities, string>
        {
            { KP_Capabilities.Start,                     "Новый формат RDUCFG"},
            { KP_Capabilities.ModuleGSM,                 "Модуль GSM"},
            { KP_Capabilities.ModuleADE,                 "Модуль ADE"},
            { KP_Capabilities.RADIO_CLOCK_AND_PRIORITY,  "Поддержка радиочасов и приоритетов синхронизации времени"},
            { KP_Capabilities.ADDRESSING_TABLE,          "Поддержка настраиваемых таблиц адресаций"},
            { KP_Capabilities.UPD_ST,                    "Поддержка обновления (с проверкой состояния отправленного файла обновления)"},
            { KP_Capabilities.CONFIG_JSON,               "Поддержка файла конфигурации config.json"},
            { KP_Capabilities.TRANSFIL_IEC_V2,           "Поддержка канала связи с протоколом МЭК-60870 (реализована работа с секциями)"},
            { KP_Capabilities.OID_V2,                    "Переработанный OID v2 вместимый в uint32 #(OID_V2)" },
            { KP_Capabilities.EVN_IVKE,                  "Поддержка событий резервного питания, клеммной крышки, дверки шкафа" },
            { KP_Capabilities.TIMEZONE_OFFSET,           "Поддержка дополнительного смещения часового пояса на канале МЭК101/104" },
            { KP_Capabilities.HOT_STANDBY,               "Поддержка функции горячего резерва" +
                                                         " | Поддержка перехода на системное время с часовыми поясами" +
                                                         " | Поддержка записи в журнал ТУ" +
                                                         " | Поддержка запроса конфигурационных параметров через файлы по списку" +
                                                         " | Поддержка выполнения сервисных команд через файл"}
        };
        
        
        public static IEnumerable<string> GetListCapabilities(this KP_Capabilities capabilities)
        {
            List<string> list = new List<string>();

            var all = GetAll_Capabilities();
            if (!all.IsNullOrEmpty())
            {
                foreach (var capability in all)
                {
                    // HasFlag needs every bit of capability to be set in the mask; a flag without
                    // a name in CapabilityNames is skipped.
                    if ((capabilities.HasFlag(capability)) && (CapabilityNames.TryGetValue(capability, out var name))) // test flag
                        list.Add(name);
                }
            }

            return list;
        }
    }
    
    /// <summary>
    /// Immutable event data: the capability and the boolean are fixed at construction.
    /// </summary>
    public class KPCapabilityChangedEventArg : EventArgs
    {
        private readonly KP_Capabilities _capability;
        private readonly bool _clearOrSet;

        public KPCapabilityChangedEventArg(KP_Capabilities capability, bool clearOrSet)
        {
            _capability = capability;
            _clearOrSet = clearOrSet;
        }

        public KP_Capabilities Capability { get { return _capability; } }
        public bool ClearOrSet { get { return _clearOrSet; } }
    }
}
