/*
 * Classifies EDType values into size and kind families and maps ETypePin and EModule values to
 * data types, groups, tasks and object types by delegating to TObjId. Composite checks are built
 * from simpler ones, such as IsTS_DTS from IsBool and IsDoubleBool, and IsReal from IsFloat and
 * IsDouble.
 */
namespace Melnoro.IKPBasis.ObjId
{
    public static class ExtensionObjId
    {
        public static bool IsTS_DTS(this EDType dt)
        {
            return dt.IsBool() || dt.IsDoubleBool();
        }

        public static bool IsBool(this EDType dt)
        {
            return (dt == EDType.Bool) || (dt == EDType.QBool);
        }

        public static bool IsDoubleBool(this EDType dt)
        {
            return (dt == EDType.Bit2) || (dt == EDType.QBit2);
        }

        public static bool IsByte(this EDType dt)
        {
            return (dt == EDType.Bit8) || ((dt == EDType.Byte) || (dt == EDType.QByte)) || (dt == EDType.SByte) || (dt == EDType.SQByte);
        }

        public static bool Is2Byte(this EDType dt)
        {
            return (dt == EDType.Byte2) || (dt == EDType.QByte2) || (dt == EDType.SByte2) || (dt == EDType.SQByte2);
        }

        public static bool Is3Byte(this EDType dt)
        {
            return (dt == EDType.Byte3) || (dt == EDType.QByte3) || (dt == EDType.SQByte3);
        }

        public static bool Is4Byte(this EDType dt)
        {
            return (dt == EDType.Byte4) || (dt == EDType.QByte4) || (dt == EDType.SByte4) || (dt == EDType.SQByte4);
        }

        public static bool IsFloat(this EDType dt)
        {
            return (dt == EDType.Float) || (dt == EDType.QFloat);
        }

        public static bool IsDouble(this EDType dt)
        {
            return (dt == EDType.Double) || (dt == EDType.QDouble);
        }

        public static bool IsReal(this EDType dt)
        {
            return dt.IsFloat() || dt.IsDouble();
        }

        /// <summary>
        /// True for ETypePin.Any and for every value of 200 or more; with IsNotETypePin this splits
        /// the enum at 200, the same base that OID subtracts when it folds a pin type into a pin
        /// number.
        /// </summary>
        public static bool IsMelnoroTypePin(this ETypePin typePin)
        {
            return (typePin == ETypePin.Any) || !typePin.IsNotETypePin();
        }

        public static bool IsNotETypePin(this ETypePin typePin)
        {
            return (int) typePin < 200;
        }

        public static EDType TObjId_DType(this ETypePin typePin)
        {
            return TObjId.GetDType(typePin);
        }

        public static EDGroup TObjId_DGroup(this ETypePin typePin)
        {
            return TObjId.GetDGroup(typePin);
        }

        public static ETask TObjId_Task(this EModule module)
        {
            return TObjId.GetTask(module);
        }

        public static EOType TObjId_OType(this EModule module)
        {
            return TObjId.GetOType(module);
        }

        /// <summary>
        /// Asks TObjId for the module's task once and accepts only Module or Subbloc; any other
        /// task gives false.
        /// </summary>
        public static bool IsModuleOrSubbloc(this EModule module)
        {
            var task = TObjId.GetTask(module);
            return (task == ETask.Module) || (task == ETask.Subbloc);
        }

        /// <summary>
        /// Values accepted by IsMelnoroTypePin print by enum name; any other value prints as its
        /// data type and data group from TObjId, joined by a dot.
        /// </summary>
        public static string ToStringFull(this ETypePin typePin)
        {
            return typePin.IsMelnoroTypePin()
                ? typePin.ToString()
                : (TObjId.GetDType(typePin) + "." + TObjId.GetDGroup(typePin));
        }
    }
}
