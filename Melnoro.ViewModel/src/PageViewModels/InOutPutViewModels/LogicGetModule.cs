/*
 * Extension helpers that walk a sequence of model objects and collect modules or their typed
 * inputs and outputs. GetModule flattens controllers and interface objects into their children,
 * and the GetManyIO methods pick agent objects and concatenate each agent's inputs of type T
 * sorted by Name.
 */
using System.Collections.Generic;
using System.Linq;
using Melnoro.Model.KP;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels
{
    public static class LogicGetModule
    {
        /// <summary>
        /// Кол-во ТС, значение которых передается на связ. центр и которые
        /// отображаются в интреф. оператора (в мнемосхемах и таблице по расширенным выборкам)
        /// </summary>
        public static IEnumerable<T> GetManyIOCenter<T>(this IEnumerable<Base> device)
            where T : InputOutputPU8<IO_CenterBase>
        {
            // Lazy, so the query is evaluated on each enumeration; items are grouped by agent in
            // input order and sorted by Name within each agent.
            return
                device.OfType<AgentDevice>()
                    .SelectMany(a => a.InputOutputs<T>().OrderBy(i => i.Name));
        }

        public static IEnumerable<T> GetManyIOCenterIED<T>(this IEnumerable<Base> device, bool sortByID = false)
             where T : InputOutput
        {
            var rez = device.OfType<AgentDevice>()
                            .SelectMany(
                                a => a.InputOutputs<T>().OrderBy(i=>i.Name)).ToList();
            // Falls back to the Agent of each Device only when the AgentDevice pass finds no T at
            // all, even if AgentDevice items exist; sortByID orders by MeasurementID and applies
            // only to this fallback.
            if (!rez.Any())
            {
                rez =
                    device.OfType<Device>()
                          .Select(dev => dev.Agent)
                          .SelectMany(
                            a => !sortByID ? a.InputOutputs<T>().OrderBy(i => i.Name) :
                                  a.InputOutputs<T>().OrderBy(i => i.MeasurementID)).ToList();
            }
            return rez;
        }

        public static IEnumerable<T> GetManyIOFromController<T>(this IEnumerable<Base> device) where T : InputOutput
        {
            return
                device.OfType<AgentController>()
                    .SelectMany(a => a.InputOutputs<T>().OrderBy(i => i.Name)).ToList();
        }

        /// <summary>
        /// A null input gives an empty list. Controllers are expanded recursively and contribute
        /// nothing when childless, interface objects contribute their direct children without
        /// recursion, and every other object is added itself.
        /// </summary>
        public static IList<Base> GetModule(this IEnumerable<Base> item)
        {
            var results = new List<Base>();
            if (item == null)
            {
                return results;
            }

            foreach (var obj in item)
            {
                if (obj is Controller)
                {
                    if (obj.Children.Any()) results.AddRange(GetModule(obj.Children));
                }
                else if (obj.IsInterfaceKP())
                {
                    if (obj.Children.Any()) results.AddRange(obj.Children);
                }
                else results.Add(obj);
            }
            return results;
        }
    }
}
