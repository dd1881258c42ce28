namespace Melnoro.IKPBasis.ObjId
{
    /// <summary>
    /// Text labels for TOI records by module, with Russian labels and English twins.
    /// </summary>
    public static class ExtensionTOI
    {
        /// <summary>
        /// формат описания
        /// </summary>
        public const string DescriptionFormat = @"{0}:{1}";

        /// <summary>
        /// описание типа МЭК
        /// </summary>
        public const string IECType = @"МЭК адрес";

        public const string IECType_EN = @"IEC address";

        /// <summary>
        /// описание типа АСУТП
        /// </summary>
        public const string ASUTPType = @"ИУ({0})";

        public const string ASUTPType_EN = @"ASUTP({0})";

        /// <summary>
        /// описание типа Учёт
        /// </summary>
        public const string UchetType = @"Учет({0})";

        public const string UchetType_EN = @"Accounting({0})";

        /// <summary>
        /// описание типа Тепло
        /// </summary>
        public const string TeploType = @"Тепло({0})";

        public const string TeploType_EN = @"Hot({0})";

        /// <summary>
        /// Числовое представление записи объекта из таблицы m_toi.
        /// </summary>
        /// <param name="toi">Объект информации о записи.</param>
        public static string ToStringNumericTObjId(this TOI toi)
        {
            return TObjId.FromToi(toi).ToStringNumeric();
        }

        /// <summary>
        /// Получить номер и категорию записи.
        /// </summary>
        /// <param name="toi"></param>
        /// <returns></returns>
        public static string ToStringShortTObjId(this TOI toi)
        {
            return TObjId.FromToi(toi).ToStringShort();
        }

        public static bool HaveTypeDescription(this TOI toi)
        {
            // TeploSbor is left out here although TypeDescription formats it with a type label.
            return toi != null && (toi.Module == EModule.Repeater || toi.Module == EModule.IED || toi.Module == EModule.Uchet);
        }

        /// <summary>
        /// Получить описание в зависимости от подмодуля.
        /// </summary>
        /// <param name="toi">Объект информации о записи.</param>
        /// <param name="useOIDAsDefault">Если true, то метод выдаёт описание, как число OID, если false, то возвращается описание из TOI.ToString()</param>
        /// <returns>Текстовое описание для соответствующего подмодуля,
        /// либо пустая строка в случае если на вход передали null.</returns>
        public static string TypeDescription(this TOI toi, bool useOIDAsDefault = false)
        {
            if (toi == null)
            {
                return string.Empty;
            }

            var dataType = string.Empty;

            switch (toi.Module)
            {
                case EModule.Repeater:
                    dataType = IECType;
                    break;

                case EModule.IED:
                    dataType = string.Format(ASUTPType, toi.Devnum);
                    break;

                case EModule.Uchet:
                    dataType = string.Format(UchetType, toi.Devnum);
                    break;

                case EModule.TeploSbor:
                    dataType = string.Format(TeploType, toi.Devnum);
                    break;

                default:
                    if (useOIDAsDefault)
                    {
                        // Falls back to the OID text of the record when no label fits.
                        var oid = new OID();
                        oid.ConvertFromToi(toi);
                        return oid.ToString();
                    }
                    else
                    {
                        return toi.ToString();
                    }
            }
            // Example: an IED record with Devnum 3 and Pinnum 7 gives "ИУ(3):7".
            return string.Format(DescriptionFormat, dataType, toi.Pinnum);
        }

        public static bool IsRetransmission(this TOI toi)
        {
            if (toi == null)
            {
                return false;
            }
            return toi.Module == EModule.Repeater;
        }

        public static int AlgorithmPinnum(this TOI toi)
        {
            // Packs 16 pins per device: Devnum 2, Pinnum 5 gives 37. A null record gives 0.
            return toi != null ? toi.Devnum * 16 + toi.Pinnum : 0;
        }

        public static bool IsTaskAsutp(this TOI toi)
        {
            // An IED record with device number 0 counts as a task; positive numbers count as
            // devices.
            return toi != null && toi.Module == EModule.IED && toi.Devnum == 0;
        }

        public static bool IsIedAsutp(this TOI toi)
        {
            return toi != null && toi.Module == EModule.IED && toi.Devnum > 0;
        }
    }
}
