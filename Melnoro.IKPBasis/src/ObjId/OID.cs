/*
 * Packs a data point into a module, a device number and a 16-bit pin number, and converts it to
 * and from TOI, IEC information object addresses and dotted strings. ConvertFromToi and ToToi
 * mirror each other per module: Controller pins are shifted by 0x2028, special-data pins by 0x25f0
 * less 320, and for modules 2 to 6 the pin type is folded into the pin number in slots of
 * Const.StepTmPinnum. Equality, hashing, ordering and text use the masked Devnum, not the raw
 * field.
 */
namespace Melnoro.IKPBasis.ObjId
{
    using System;
    using Linux;
    using Linux.KPR_01M;

    public class OID : IComparable
    {
        /// <summary>
        /// Raw device number as set; read it through Devnum so modules without device numbers
        /// report 0.
        /// </summary>
        private ushort _devnum;

        public module_t Module { get; private set; }

        public ushort Devnum => !HasGrandDevnum(Module) ? (ushort) 0 : _devnum;

        public ushort Pinnum { get; private set; }

        /// <summary>
        /// Unfolds the pin number of a telemechanical module: with Pinnum = 2 * StepTmPinnum + 5,
        /// TmPinType is (ETypePin)202 and TmPinnum is 5.
        /// </summary>
        public int TmPinnum => GetTmPinnum(Pinnum);

        public ETypePin TmPinType => GetTypePin(Pinnum);

        /// <summary>
        /// Splits an IEC address: bits 16 to 23 become the device number, the low 16 bits the pin
        /// number, and the top byte is dropped, so 0x012345 gives device 1, pin 0x2345.
        /// </summary>
        public static OID FromIoa(uint ioa)
        {
            return new OID(module_t.IoaIec, (ushort) ((ioa >> 0x10) & 0xff), (ushort) (ioa & 0xffff));
        }

        public OID()
        {
            Module = module_t.IoaKpr;
            _devnum = 0;
            Pinnum = 0;
        }

        public OID(module_t module, ushort devnum, ushort pinnum)
        {
            Module = module;
            _devnum = devnum;
            Pinnum = pinnum;
        }

        /// <summary>
        /// Parses "module.devnum.pinnum" in decimal, with the module as a byte; null, a part count
        /// other than three or any unparsable part gives null instead of an exception. "3.1.17"
        /// gives module 3, device 1, pin 17; the module number is not checked against module_t.
        /// </summary>
        public static OID FromOidString(string numericOid)
        {
            if (numericOid == null)
            {
                return null;
            }
            string[] strArray = numericOid.Split(new[] {'.'});
            if (strArray.Length != 3)
            {
                return null;
            }
            if (!byte.TryParse(strArray[0], out var num))
            {
                return null;
            }
            if (!ushort.TryParse(strArray[1], out var num2))
            {
                return null;
            }
            if (!ushort.TryParse(strArray[2], out var num3))
            {
                return null;
            }
            return new OID((module_t) num, num2, num3);
        }

        /// <summary>
        /// Returns null when ConvertFromToi rejects the TOI, so the partly filled object never
        /// escapes.
        /// </summary>
        public static OID FromToi(TOI toi)
        {
            var oid = new OID();
            return !oid.ConvertFromToi(toi) ? null : oid;
        }

        /// <summary>
        /// Returns false for a null or invalid TOI and for modules with no case below; the
        /// telemechanical check can fail after Module and the device number were already written,
        /// leaving this instance partly updated.
        /// </summary>
        public bool ConvertFromToi(TOI toi)
        {
            if ((toi == null) || !toi.Valid())
            {
                return false;
            }
            switch (toi.Module)
            {
                case EModule.ModuleMP04:
                    Module = module_t.ModuleMP04;
                    break;
                case EModule.ModuleUSO:
                case EModule.ModuleTS:
                case EModule.ModuleTU:
                case EModule.ModuleTIT:
                case EModule.KPR:
                    // These modules are cast across by number, so their EModule and module_t
                    // values must stay equal.
                    Module = (module_t) toi.Module;
                    break;
                // The TOI pin number holds an IEC address here; it is split as in FromIoa and the
                // method returns early, skipping the device and pin steps below.
                case EModule.Repeater:
                    Module = module_t.IoaIec;
                    _devnum = (ushort) ((toi.Pinnum >> 0x10) & 0xff);
                    Pinnum = (ushort) (toi.Pinnum & 0xffff);
                    return true;
                case EModule.SpecData:
                    if (toi.TypePin != ETypePin.Any)
                    {
                        return false;
                    }
                    Module = module_t.IoaKpr;
                    break;
                case EModule.Controller:
                    Module = module_t.IoaKpr;
                    break;
                case EModule.IED:
                    Module = module_t.IED;
                    break;
                case EModule.CEE:
                    Module = module_t.CEE;
                    break;
                case EModule.Uchet:
                    Module = module_t.Uchet;
                    break;
                case EModule.Algorithm:
                    Module = module_t.Algorithm;
                    break;
                default:
                    return false;
            }
            _devnum = toi.Devnum;
            if (toi.Module == EModule.Controller)
            {
                // Shifted into the KPR address space; ToToi subtracts 0x2028 again, so pin 5
                // becomes 0x202D and back.
                Pinnum = (ushort) (0x2028 + toi.Pinnum);
            }
            else if (toi.Module == EModule.SpecData)
            {
                // Special-data pins are offset by 0x25f0, and GetModuleIoaKpr recognises that
                // range. ToToi adds 320 on the way back, so 320 is taken off here to keep the
                // round trip exact.
                Pinnum = (ushort) (toi.Pinnum - 320 + 0x25f0);
            }
            else if (IsTelemechanical(Module))
            {
                // The type must be at least 200 and the pin must fit one slot, or it would spill
                // into the next type's range.
                if (((int) toi.TypePin < 200) || (toi.Pinnum >= Const.StepTmPinnum))
                {
                    return false;
                }
                // Type 201 with pin 7 becomes StepTmPinnum + 7; the ushort cast truncates if the
                // result exceeds 65535.
                Pinnum = (ushort) ((((int) toi.TypePin - 200)*Const.StepTmPinnum) + toi.Pinnum);
            }
            else
            {
                Pinnum = (ushort) toi.Pinnum;
            }
            return true;
        }

        public TOI ToToi()
        {
            EModule module;
            switch (Module)
            {
                case module_t.ModuleUSO:
                case module_t.ModuleTS:
                case module_t.ModuleTU:
                case module_t.ModuleTIT:
                    module = (EModule) Module;
                    break;
                case module_t.ModuleMP04:
                    module = EModule.ModuleMP04;
                    break;
                case module_t.CEE:
                    module = EModule.CEE;
                    break;
                case module_t.IED:
                    module = EModule.IED;
                    break;
                case module_t.IoaKpr:
                    // The module is recovered from the pin range, so Controller and special-data
                    // pins come back as their own modules.
                    module = GetModuleIoaKpr(Pinnum);
                    break;
                case module_t.IoaIec:
                    // IEC points go through the combined address and come back as a Repeater TOI.
                    return TOI.FromIoa(Ioa());
                case module_t.Uchet:
                    module = EModule.Uchet;
                    break;
                case module_t.Algorithm:
                    module = EModule.Algorithm;
                    break;
                default:
                    return null;
            }
            // Starts with type Any; the branches below undo the per-module pin encoding.
            var toi = new TOI(module, Devnum, ETypePin.Any, Pinnum);
            if (toi.Module == EModule.Controller)
            {
                toi.SetPinnum(Pinnum - 0x2028);
            }
            else if (toi.Module == EModule.SpecData)
            {
                toi.SetPinnum((Pinnum - 0x25f0) + 320);
            }
            else if (IsTelemechanical(Module))
            {
                toi.Set(TmPinType, TmPinnum);
            }
            return toi;
        }

        /// <summary>
        /// IoaKpr returns the pin number, IoaIec the device shifted 16 bits over the pin (device 1,
        /// pin 0x2345 gives 0x12345), and every other module -1.
        /// </summary>
        public int Ioa()
        {
            switch (Module)
            {
                case module_t.IoaKpr:
                    return Pinnum;
                case module_t.IoaIec:
                    return ((Devnum << 0x10) | Pinnum);
            }
            return -1;
        }

        public override int GetHashCode()
        {
            // Module lands from bit 26, device from bit 16 and pin in the low 16 bits; masked
            // Devnum keeps equal OIDs hashing alike.
            return (((((int) Module)*0x4000000) ^ (Devnum << 0x10)) ^ Pinnum);
        }

        public override bool Equals(object obj)
        {
            var oid = obj as OID;
            return ((oid != null) && Equals(oid));
        }

        public bool Equals(OID oid)
        {
            return (ReferenceEquals(this, oid) ||
                    ((oid != null) &&
                     ((Module == oid.Module) && ((Devnum == oid.Devnum) && (Pinnum == oid.Pinnum)))));
        }

        public string ToStringEnums()
        {
            return $"{Module}.{(int) Devnum}.{(int) Pinnum}";
        }

        public string ToStringNumeric()
        {
            return ToStringNumeric(Module, Devnum, Pinnum);
        }

        public string ToStringExt()
        {
            return ToStringExt(Module, Devnum, Pinnum);
        }

        public override string ToString()
        {
            return ToStringExt();
        }

        /// <summary>
        /// Orders by module, then masked device number, then pin; null sorts first and a non-OID
        /// argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            if (obj is OID)
            {
                var oid = (OID) obj;
                var num = Module.CompareTo(oid.Module);
                if (num != 0)
                {
                    return num;
                }
                num = Devnum.CompareTo(oid.Devnum);
                return num == 0 ? Pinnum.CompareTo(oid.Pinnum) : num;
            }
            throw new ArgumentException("Object is not a OID");
        }

        /// <summary>
        /// Maps an IoaKpr pin to a TOI module: Controller when IsAddressQnx matches, SpecData in
        /// the 0x25f0 to 0x2640 interval, otherwise KPR.
        /// </summary>
        internal static EModule GetModuleIoaKpr(int ioaKpr)
        {
            if (ioaKpr.IsAddressQnx())
            {
                return EModule.Controller;
            }
            if (ioaKpr.in_interval(0x25f0, 0x2640))
            {
                return EModule.SpecData;
            }
            return EModule.KPR;
        }

        private static string ToStringNumeric(module_t module, ushort devnum, ushort pinnum)
        {
            return $"{(int) module}.{(int) devnum}.{(int) pinnum}";
        }

        /// <summary>
        /// Telemechanical modules get the decoded type and slot pin appended, giving the form
        /// "module.dev.pin(Type#slot)".
        /// </summary>
        private static string ToStringExt(module_t module, ushort devnum, ushort pinnum)
        {
            var str = ToStringNumeric(module, devnum, pinnum);
            if (IsTelemechanical(module))
            {
                return $"{str}({GetTypePin(pinnum)}#{GetTmPinnum(pinnum)})";
            }
            return str;
        }

        private static bool IsTelemechanical(module_t module)
        {
            // Module numbers 2 to 6 inclusive use the folded type-and-pin encoding.
            return ((int) module >= 2) && ((int) module <= 6);
        }

        private static ETypePin GetTypePin(ushort pinnum)
        {
            return (ETypePin) ((pinnum/Const.StepTmPinnum) + 200);
        }

        private static int GetTmPinnum(ushort pinnum)
        {
            return (pinnum%Const.StepTmPinnum);
        }

        private static bool HasGrandDevnum(module_t module)
        {
            switch (module)
            {
                case module_t.ModuleUSO:
                case module_t.ModuleTS:
                case module_t.ModuleTU:
                case module_t.ModuleTIT:
                case module_t.IED:
                case module_t.CEE:
                case module_t.IoaIec:
                    return true;

                case module_t.ModuleMP04:
                case module_t.IoaKpr:
                case module_t.Uchet:
                case module_t.Algorithm:
                    return false;
            }
            return false;
        }
    }
}
