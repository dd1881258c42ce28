/*
 * Turns numeric device IDs into display names for one controller. The constructor takes the meter
 * sequences from the controller's Accounting and IU sections once. NameDevice then searches them
 * by ID on each call and falls back to a generated name when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnoro.Model.KP;

namespace Melnoro.Model.Services.Journals
{
    public class CachedDevicesJournal
    {
        /// <summary>
        /// Indexed by the group number computed in NameDevice; a group outside the array uses
        /// UnknownEcontDeviceName instead.
        /// </summary>
        private static readonly string[] EcontDeviceNames =
            new[]
                {
                    "Субблок ТС3",
                    "Модуль УСО",
                    "Модуль ТС",
                    "Модуль ТУ",
                    "Модуль ТИТ",
                    "Субблок ТИИ",
                    "Субблок ТИ",
                    "Модуль тип 8",
                    "Модуль тип 9"
                };

        private const string EcontDeviceNameTemplate = "{0}({1})";

        private const string UnknownEcontDeviceName = "Неизвестное устройство";

        private readonly Controller _controller;
        private readonly IEnumerable<AgentMeter> _cee;
        private readonly IEnumerable<AgentMeter> _iu;

        public CachedDevicesJournal(Controller controller)
        {
            _controller = controller;
            _cee = controller.Accounting.AllMeters();
            _iu = controller.IU.AllMeters();
        }

        /// <summary>
        /// Ranges are checked from high to low. IDs from 0x8000 up name the controller, except
        /// 0x8101 to 0x810F, which give the NTP client label. Negative IDs and IDs from 11000 to
        /// 0x7FFF reach the generic fallback at the end.
        /// </summary>
        public string NameDevice(int idDevice)
        {
            if (idDevice >= 0x8000)
            {
                if (idDevice > 0x8100 && idDevice < 0x8110)
                {
                    return "NTP-клиент";
                }
                if (!String.IsNullOrWhiteSpace(_controller.Name))
                {
                    return _controller.Name;
                }
                return "Контроллер";
            }
            if (idDevice >= 0)
            {
                if (idDevice >= 0 && idDevice < 8000)
                {
                    return _cee.FirstOrDefault(c => c.ID_CEE == idDevice)?.Name ?? ("СЭЭ №" + idDevice);
                }
                if (idDevice >= 8000 && idDevice < 9000)
                {
                    // The offset is removed before matching ID_IED, so 8005 looks up the meter
                    // with ID_IED 5 and falls back to number 5.
                    idDevice -= 8000;
                    return _iu.FirstOrDefault(c => c.ID_IED == idDevice)?.Name ?? ("ИУ №" + idDevice);
                }
                if (idDevice >= 9000 && idDevice < 10000)
                {
                    // Example: 9205 gives newId 105, group 1 (the second name) and order 6,
                    // formatted as that name followed by "(6)".
                    int newId = idDevice - 9100;
                    int group = newId / 100;

                    string devName = (group >= 0 && group < EcontDeviceNames.Length) ? EcontDeviceNames[group] : UnknownEcontDeviceName;
                    int order = newId % 100 + 1;

                    return String.Format(EcontDeviceNameTemplate, devName, order);
                }
                if (idDevice >= 10000 && idDevice < 11000)
                {
                    idDevice -= 10000;
                    return "Тепловычислитель №" + idDevice;
                }
            }
            return "Устройство №" + idDevice;
        }

        /// <summary>
        /// ControllerCP2 instances get a fixed prefix. Other controllers get the name and the ID
        /// counted from 1, so ID 0 shows as №1.
        /// </summary>
        private string TypeModule(string nameDevice, int idDevice)
        {
            if (_controller is ControllerCP2)
            {
                return "Субблок ";
            }
            return "Модуль " + nameDevice + " №" + (idDevice + 1);
        }
    }
}
