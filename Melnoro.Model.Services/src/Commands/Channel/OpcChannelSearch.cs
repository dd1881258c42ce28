/*
 * Looks up the available OPC controllers when run as a service and exposes the result. Run calls
 * the base Run, fetches the controller list from the OPC library, stores it as an array and
 * reports success; any exception is logged and reported as failure. After a failure, Controllers
 * keeps the earlier array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnoro.Channel.OPC;
using NLog;

namespace Melnoro.Model.Services.Commands.Channel
{
    /// <summary>
    /// Поисковик ОРС котроллеров.
    /// </summary>
    public class OpcChannelSearch : ServiceBase
    {
        private ControllerInfo[] _controllers;

        /// <summary>
        /// Создает "поисковик".
        /// </summary>
        public OpcChannelSearch()
        {
            // Starts with an empty array so that Controllers is never null, even before Run or
            // after a failed Run.
            _controllers = new ControllerInfo[0];
        }

        public override void Run()
        {
            base.Run();

            try
            {
                // The list is copied into an array, so later reads of Controllers do not repeat
                // the lookup.
                _controllers = global::Melnoro.Channel.OPC.Utils.Controllers().ToArray();

                NotifyComplete(true);
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e);

                NotifyComplete(false);
            }
        }

        /// <summary>
        /// Полечить набор найденных ОРС каналов.
        /// </summary>
        public IEnumerable<ControllerInfo> Controllers
        {
            get { return _controllers; }
        }
    }
}
