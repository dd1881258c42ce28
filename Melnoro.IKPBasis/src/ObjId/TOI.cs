/*
 * Identifies a point by module, device number, pin type and pin number, storing raw values but
 * exposing masked ones: a negative or irrelevant device number reads 0, a pin type on a module
 * without types reads Any, and a negative pin reads 0. Equality, hashing, ordering, text and Clone
 * all go through the masked properties, while Valid inspects the raw fields so callers such as
 * OID.ConvertFromToi can reject negative input.
 */
namespace Melnoro.IKPBasis.ObjId
{
    using System;

    public class TOI : IEquatable<TOI>, IComparable
    {
        /// <summary>
        /// Stored as short, so a ushort device number above 32767 turns negative, after which
        /// Devnum reads 0 and Valid fails.
        /// </summary>
        private short _devnum;
        private ETypePin _typePin;
        private int _pinnum;

        public EModule Module { get; private set; }

        public ushort Devnum
        {
            get { return _devnum < 0 || !HasGrandDevnum(Module) ? (ushort) 0 : (ushort) _devnum; }
        }

        public ETypePin TypePin => !HasGrandTypePin(Module) ? ETypePin.Any : _typePin;

        public int Pinnum => _pinnum < 0 ? 0 : _pinnum;

        /// <summary>
        /// The address is kept whole as the pin number of a Repeater TOI, which has no device
        /// number.
        /// </summary>
        public static TOI FromIoa(int ioa)
        {
            return new TOI(EModule.Repeater, ioa);
        }

        public TOI()
        {
            Module = EModule.None;
            _typePin = ETypePin.Any;
        }

        public TOI(string numericToi)
        {
            var strArray = numericToi.Split(new[] {'.'});
            if (((strArray.Length == 4) && ushort.TryParse(strArray[1], out var num)) &&
                (uint.TryParse(strArray[3], out var num2) && ushort.TryParse(strArray[0], out var num3)) &&
                byte.TryParse(strArray[2], out var num4))
            {
                Module = (EModule) num3;
                _devnum = (short) num;
                _typePin = (ETypePin) num4;
                _pinnum = (int) num2;
            }
            else
            {
                Module = EModule.None;
                _typePin = ETypePin.Any;
            }
        }

        /// <summary>
        /// The module comes from OID.GetModuleIoaKpr, but the pin keeps the raw address without
        /// removing the 0x2028 or 0x25f0 offset that OID.ToToi removes.
        /// </summary>
        public TOI(int ioaKpr)
        {
            Module = OID.GetModuleIoaKpr(ioaKpr);
            _devnum = 0;
            _typePin = ETypePin.Any;
            _pinnum = ioaKpr;
        }

        public TOI(EModule module, int pinnum)
        {
            Module = module;
            _devnum = 0;
            _typePin = ETypePin.Any;
            _pinnum = pinnum;
        }

        public TOI(EModule module, ETypePin typePin, int pinnum = 0)
        {
            Module = module;
            _devnum = 0;
            _typePin = typePin;
            _pinnum = pinnum;
        }

        public TOI(EModule module, ushort devnum, ETypePin typePin, int pinnum)
        {
            Module = module;
            _devnum = (short) devnum;
            _typePin = typePin;
            _pinnum = pinnum;
        }

        /// <summary>
        /// Returns a copy with type Any, built from the raw fields, or null when the type is
        /// already Any.
        /// </summary>
        public TOI GetAnotherTOI()
        {
            return _typePin == ETypePin.Any ? null : new TOI(Module, (ushort) _devnum, ETypePin.Any, _pinnum);
        }

        /// <summary>
        /// The device number defaults to 0 and is taken as short, so a negative value can be set
        /// and later fails Valid.
        /// </summary>
        public void Set(EModule module, short devnum = 0)
        {
            Module = module;
            _devnum = devnum;
        }

        public void Set(ETypePin typePin, int pinnum = 0)
        {
            _typePin = typePin;
            _pinnum = pinnum;
        }

        /// <summary>
        /// Resets the device and pin numbers to 0, unlike the other setters.
        /// </summary>
        public void Set(EModule module, ETypePin typePin)
        {
            Module = module;
            _devnum = 0;
            _typePin = typePin;
            _pinnum = 0;
        }

        public void SetPinnum(int pinnum)
        {
            _pinnum = pinnum;
        }

        public void SetDevnum(short devnum)
        {
            _devnum = devnum;
        }

        /// <summary>
        /// Only raw negatives fail; module, type and unused fields are not checked.
        /// </summary>
        public bool Valid()
        {
            return (_devnum >= 0) && (_pinnum >= 0);
        }

        public override string ToString()
        {
            return $"{Module}.{Devnum}.{TypePin}.{Pinnum}";
        }

        public string ToStringNumeric()
        {
            return $"{(int) Module}.{Devnum}.{(int) TypePin}.{Pinnum}";
        }

        public override int GetHashCode()
        {
            // The fields overlap: a pin number at or above 1024 reaches the type bits. Equal
            // objects still hash the same because the masked properties and canonical type are used.
            if (Module == EModule.Algorithm)
            {
                return (((int) Module) << 0x17) ^ this.AlgorithmPinnum().GetHashCode();
            }
            // Modules without pin types contribute 0 in the type bits, so their raw type never
            // affects the hash.
            var typePin = HasGrandTypePin(Module) ? TObjId.GetTypePin(Module, TypePin).GetHashCode() : 0;
            return (((((int) Module) << 0x17) ^ (Devnum << 0x12)) ^ (typePin << 10)) ^ Pinnum;
        }

        /// <summary>
        /// Orders by module, device, type and pin using masked values; the type is compared
        /// directly, not in TObjId's canonical form. Null sorts first; other argument types throw.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            if (obj is TOI)
            {
                var toi = (TOI) obj;
                var num = Module.CompareTo(toi.Module);
                if (num != 0)
                {
                    return num;
                }
                num = Devnum.CompareTo(toi.Devnum);
                if (num != 0)
                {
                    return num;
                }
                num = TypePin.CompareTo(toi.TypePin);
                return num == 0 ? Pinnum.CompareTo(toi.Pinnum) : num;
            }
            throw new ArgumentException("Object is not a TOI");
        }

        public override bool Equals(object obj)
        {
            var toi = obj as TOI;
            return ((toi != null) && Equals(toi));
        }

        public bool Equals(TOI toi)
        {
            if (ReferenceEquals(this, toi))
            {
                return true;
            }
            if ((toi == null) || (Module != toi.Module))
            {
                return false;
            }
            // Algorithm points compare only by AlgorithmPinnum. The device number and type are
            // ignored, and GetHashCode hashes these points the same way.
            if (Module == EModule.Algorithm)
            {
                var algorithmPinnum = this.AlgorithmPinnum();
                return (toi.AlgorithmPinnum() == algorithmPinnum);
            }
            // Pin numbers compare masked, so a negative raw pin equals pin 0.
            if (Pinnum != toi.Pinnum)
            {
                return false;
            }
            // Device numbers matter only for modules that carry them.
            if (HasGrandDevnum(Module) && (Devnum != toi.Devnum))
            {
                return false;
            }
            if (!HasGrandTypePin(Module) || (TypePin == toi.TypePin))
            {
                return true;
            }
            // Two different type values still match when TObjId maps both to the same type for
            // this module.
            var typePin = TObjId.GetTypePin(Module, TypePin);
            var otherTypePin = TObjId.GetTypePin(toi.Module, toi.TypePin);
            return (typePin == otherTypePin);
        }

        /// <summary>
        /// Copies masked values, so raw negatives or ignored fields come back as 0 or Any.
        /// </summary>
        public TOI Clone()
        {
            return new TOI(Module, Devnum, TypePin, Pinnum);
        }

        /// <summary>
        /// Unlisted modules, such as None or KPR, report false.
        /// </summary>
        private static bool HasGrandDevnum(EModule module)
        {
            switch (module)
            {
                case EModule.ModuleUSO:
                case EModule.ModuleTS:
                case EModule.ModuleTU:
                case EModule.ModuleTIT:
                case EModule.IED:
                case EModule.CEE:
                case EModule.UspdTII:
                case EModule.HeatMeter:
                case EModule.SubblocTS2:
                case EModule.SubblocTU:
                case EModule.SubblocTIT:
                case EModule.SubblocTII2:
                case EModule.SubblocTS3:
                case EModule.SubblocTI:
                    return true;

                case EModule.ModuleMP04:
                case EModule.Controller:
                case EModule.SpecData:
                case EModule.Uchet:
                case EModule.Repeater:
                case EModule.Algorithm:
                case EModule.SubblocCP2:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Unlisted modules report false, so their TypePin reads Any.
        /// </summary>
        private static bool HasGrandTypePin(EModule module)
        {
            switch (module)
            {
                case EModule.ModuleMP04:
                case EModule.ModuleUSO:
                case EModule.ModuleTS:
                case EModule.ModuleTU:
                case EModule.ModuleTIT:
                case EModule.Algorithm:
                case EModule.SubblocCP2:
                case EModule.SubblocTS2:
                case EModule.SubblocTU:
                case EModule.SubblocTIT:
                case EModule.SubblocTII2:
                case EModule.SubblocTS3:
                case EModule.SubblocTI:
                case EModule.SpecData:
                    return true;

                case EModule.Controller:
                case EModule.IED:
                case EModule.CEE:
                case EModule.Uchet:
                case EModule.Repeater:
                case EModule.UspdTII:
                case EModule.HeatMeter:
                    return false;
            }
            return false;
        }
    }
}
