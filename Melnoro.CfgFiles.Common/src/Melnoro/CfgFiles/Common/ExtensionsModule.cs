/*
 * Classifies configuration model objects into EOType values and their numeric text. An InputOutput
 * pin is classified by the pin type its GetToi() result reports. Other objects, and pins whose
 * type the switch does not list, are classified by their runtime class, with EOType.None when
 * nothing matches.
 */
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.Model.KP.Task.TM.Subblocks;

namespace Melnoro.CfgFiles.Common
{
    public static class ExtensionsModule
    {
        public static EOType NumType(this Base model)
        {
            var pin = model as InputOutput;
            if (pin != null)
            {
                // A pin type missing from these cases leaves the switch without returning and
                // falls through to the class checks below.
                switch (pin.GetToi().TypePin)
                {
                    case ETypePin.Ai:
                        return EOType.TIT;
                    case ETypePin.Ao:
                    case ETypePin.Do:
                    // Ao, Do and Dio all share the TU type.
                    case ETypePin.Dio:
                        return EOType.TU;
                    case ETypePin.Di:
                        return EOType.TS;
                    case ETypePin.SP:
                        return EOType.iv;
                    case ETypePin.Vpo:
                    case ETypePin.Di2:
                        return EOType.TS3;
                    case ETypePin.Zdu:
                        return EOType.TI;
                    case ETypePin.Vs:
                        return EOType.ome;
                    case ETypePin.Se:
                        return EOType.TII;
                    case ETypePin.Le:
                        return EOType.led;
                }
            }
            // These checks run in this order and the first match wins.
            if (model is ModuleTIT || model is SubblocTIT) return EOType.TIT;
            if (model is ModuleTS || model is SubblocTS2) return EOType.TS;
            if (model is ModuleTU || model is SubblocTU) return EOType.TU;
            if (model is ModuleUSO) return EOType.USO;
            if (model is SubblocTS3) return EOType.TS3;
            if (model is SubblocTI) return EOType.TI;
            if (model is SubblocTII2) return EOType.TII;
            return EOType.None;
        }

        public static string StrNumType(this Base device)
        {
            // The result is the enum's integer value written as decimal text, not its name.
            int numType = (int) NumType(device);
            return numType.ToString();
        }
    }
}
