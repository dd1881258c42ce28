/*
 * Wraps a TIT module object, exposing its TIT polling period property and finding its analog
 * inputs among the module's children, either by type or by number through the base class lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;

namespace Melnoro.Model.KP.Task.TM.Modules {
    public class ModuleTIT : ModuleBase {
        protected internal ModuleTIT(Controller controller, IObjectBase module)
            : base(controller, module) {
        }

        public IPropertyBase PollingPeriodTIT {
            get { return Object[PropertyType.PropModulTITPollingPeriodTIT]; }
        }

        public IEnumerable<ModInputTIT> AnalogInputs() {
            return Children.OfType<ModInputTIT>();
        }

        public ModInputTIT AnalogInputByNumber(int number) {
            return InputByNumber<ModInputTIT>(number);
        }
    }
}
