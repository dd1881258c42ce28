/*
 * Classifies PinnumUchet values and converts them to and from text. IsValidUSPDPinnum checks a
 * value against the declared members of PinnumUSPD, IsEnergyPinnumUchet tests fixed numeric
 * ranges, GetDescriptionByPinnum gives a display label for selected members, and GetTypeByName
 * maps fixed measurement and billing names back to members. The extension overloads only cast to
 * int and delegate to the int versions, so both entry points agree. No state is shared, and every
 * method is a pure lookup.
 */
using System;

namespace Melnoro.IKPBasis.CEE
{
    /// <summary>
    /// Расширение функционала PinnumUchet
    /// </summary>
    public static class PinnumUchetExtension
    {
        /// <summary>
        /// Проверка что pinnum присутствует в списке USPD параметров учета
        /// </summary>
        /// <param name="pinnum">Проверяемый параметр учета</param>
        public static bool IsValidUSPDPinnum(this PinnumUchet pinnum)
        {
            // The cast passes the numeric value, so a PinnumUchet is accepted only if PinnumUSPD
            // declares a member with the same number; member names are not compared.
            return IsValidUSPDPinnum((int)pinnum);
        }

        /// <summary>
        /// Проверка что pinnum присутствует в списке USPD параметров учета
        /// </summary>
        /// <param name="pinnum">Проверяемый параметр учета</param>
        public static bool IsValidUSPDPinnum(int pinnum)
        {
            // Enum.IsDefined matches exact declared values only, so undeclared numbers and
            // combinations of members give false; it throws if the underlying type of PinnumUSPD
            // is not int.
            return Enum.IsDefined(typeof (PinnumUSPD), pinnum);
        }

        /// <summary>
        /// Проверка что pinnum AС/AСП определяет параметр энергии
        /// </summary>
        public static bool IsEnergyPinnumUchet(this PinnumUchet pinnum)
        {
            return IsEnergyPinnumUchet((int) pinnum);
        }

        /// <summary>
        /// Проверка что pinnum AС/AСП определяет параметр энергии
        /// </summary>
        public static bool IsEnergyPinnumUchet(int pinnum)
        {
            // The ranges are inclusive and checked in order: 4 returns true at this first test,
            // while 5 fails all three and reaches false.
            if (pinnum >= 1 && pinnum <= 4)
            {
                return true;
            }

            // Sixteen values, 52 through 67.
            if (pinnum >= 52 && pinnum <= 67)
            {
                return true;
            }

            // Four values, 71 through 74; 68 to 70 lie between the ranges and are not energy
            // values.
            if (pinnum >= 71 && pinnum <= 74)
            {
                return true;
            }

            // Zero, negatives and anything above 74 also end here.
            return false;
        }

        /// <summary>
        /// Получить описание по входному pinnum
        /// </summary>
        public static string GetDescriptionByPinnum(this PinnumUchet pinnum)
        {
            // Only the listed members get a label, and the label is fixed Russian display wording.
            switch (pinnum)
            {
            case PinnumUchet.EventsAndInfo:
                return "События";
            case PinnumUchet.Profile1_Ap_Aux:
                return "Профиль 1 A+";
            case PinnumUchet.Profile1_Am:
                return "Профиль 1 A-";
            case PinnumUchet.Profile1_Rp:
                return "Профиль 1 R+";
            case PinnumUchet.Profile1_Rm:
                return "Профиль 1 R-";
            case PinnumUchet.TimeDevice:
                return "Время счетчика";
            case PinnumUchet.CmdResetCEE:
                return "Команда \"сброса\" СЭЭ";
            case PinnumUchet.PercentLink:
                return "Качество связи";
            case PinnumUchet.UniversalData:
                return "Данные";
            case PinnumUchet.TypeCEE:
                return "Тип счетчика";
            case PinnumUchet.SubtypeCEE:
                return "Подтип счетчика";
            case PinnumUchet.KU:
                return "Коэффициент по напряжению";
            case PinnumUchet.KI:
                return "Коэффициент по току";
            case PinnumUchet.Multip:
                return "Дополнительный множитель";
            case PinnumUchet.DelimProfile:
                return "Делитель профиля нагрузки";
            case PinnumUchet.SerialNumber:
                return "Серийный номер";
            case PinnumUchet.ImpKWh:
                return "Постоянная счетчика";
            case PinnumUchet.Firmware:
                return "Версия ПО";
            case PinnumUchet.PeriodProfile1:
                return "Период профиля 1";
            case PinnumUchet.PeriodProfile2:
                return "Период профиля 2";
            case PinnumUchet.MaskChannels:
                return "Маска активных энергий";
            case PinnumUchet.SummerTime:
                return "Переход на лето";
            case PinnumUchet.WinterTime:
                return "Переход на зиму";
            case PinnumUchet.Temperature:
                return "Температура";
            case PinnumUchet.DiffTime:
                return "Разница времени";
            case PinnumUchet.Profile2_Ap:
                return "Профиль 2 A+";
            case PinnumUchet.Profile2_Am:
                return "Профиль 2 A-";
            case PinnumUchet.Profile2_Rp:
                return "Профиль 2 R+";
            case PinnumUchet.Profile2_Rm:
                return "Профиль 2 R-";
            // Any other member, such as Ia or PowerP that GetTypeByName can return, yields
            // string.Empty, so an empty result means no label rather than an error.
            default:
                return string.Empty;
            }
        }

        public static PinnumUchet GetTypeByName(string name, PinnumUchet defType)
        {
            // Matching is exact and case-sensitive, since a switch on string uses ordinal
            // equality; a null name matches no case and falls through without throwing.
            switch(name)
            {
                case "Измерения.Ia":
                    return PinnumUchet.Ia;
                case "Измерения.Ib":
                    return PinnumUchet.Ib;
                case "Измерения.Ic":
                    return PinnumUchet.Ic;
                case "Измерения.Ua":
                    return PinnumUchet.Ua;
                case "Измерения.Ub":
                    return PinnumUchet.Ub;
                case "Измерения.Uc":
                    return PinnumUchet.Uc;
                // Both spellings map to one member, so this mapping is not reversible: PowerP
                // cannot tell which name produced it. The same holds for Q, S and CosФ.
                case "Измерения.P":
                case "Измерения.Pсумм":
                    return PinnumUchet.PowerP;
                case "Измерения.Q":
                case "Измерения.Qсумм":
                    return PinnumUchet.PowerQ;
                case "Измерения.S":
                case "Измерения.Sсумм":
                    return PinnumUchet.PowerS;
                case "Измерения.Частота":
                    return PinnumUchet.Frequency;
                case "Измерения.CosФ":
                case "Измерения.CosФсумм":
                    return PinnumUchet.CosF;
                case "Измерения.Pa":
                    return PinnumUchet.PowerPa;
                case "Измерения.Pb":
                    return PinnumUchet.PowerPb;
                case "Измерения.Pc":
                    return PinnumUchet.PowerPc;
                case "Измерения.Qa":
                    return PinnumUchet.PowerQa;
                case "Измерения.Qb":
                    return PinnumUchet.PowerQb;
                case "Измерения.Qc":
                    return PinnumUchet.PowerQc;
                case "Измерения.Sa":
                    return PinnumUchet.PowerSa;
                case "Измерения.Sb":
                    return PinnumUchet.PowerSb;
                case "Измерения.Sc":
                    return PinnumUchet.PowerSc;
                case "Измерения.CosФa":
                    return PinnumUchet.CosFa;
                case "Измерения.CosФb":
                    return PinnumUchet.CosFb;
                case "Измерения.CosФc":
                    return PinnumUchet.CosFc;
                // Of all the names here, only Temperature also has a label in
                // GetDescriptionByPinnum.
                case "Измерения.T":
                    return PinnumUchet.Temperature;
                // The four billing names are readings since reset, one for each energy direction:
                // A+, A-, R+ and R-.
                case "Показание от сброса A+":
                    return PinnumUchet.Billing_Ap;
                case "Показание от сброса A-":
                    return PinnumUchet.Billing_Am;
                case "Показание от сброса R+":
                    return PinnumUchet.Billing_Rp;
                case "Показание от сброса R-":
                    return PinnumUchet.Billing_Rm;
            }
            // Unmatched names, including ones that differ only in case or spacing, return the
            // caller's default.
            return defType;
        }

    }
}
