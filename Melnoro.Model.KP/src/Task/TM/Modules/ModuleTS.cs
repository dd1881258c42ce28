/*
 * Wraps a TS module object, exposing its TS polling period and selecting its ModInputTS children,
 * either all of them lazily or one by number through the base InputByNumber lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;

namespace Melnoro.Model.KP.Task.TM.Modules
{
    public class ModuleTS : ModuleBase
    {
        protected internal ModuleTS(Controller controller, IObjectBase module)
            : base(controller, module)
        {
        }

        public IPropertyBase PollingPeriodTS
        {
            get { return Object[PropertyType.PropModulTSPollingPeriodTS]; }
        }

        public IEnumerable<ModInputTS> InputsTS()
        {
            return Children.OfType<ModInputTS>();
        }

        public ModInputTS InputsTSByNumber(int number)
        {
            return InputByNumber<ModInputTS>(number);
        }
    }
}
