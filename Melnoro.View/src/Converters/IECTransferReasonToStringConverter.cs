/*
 * Turns an IEC 60870 transfer reason into display text for one-way WPF bindings. Each listed
 * TransferReason member maps to a localized resource string, and the group and counter-group
 * answer members are numbered through a format string. Any other member falls back to the enum's
 * own ToString. Null input or any other type gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.Strings.Properties;

namespace Melnoro.View.Converters
{
    /// <summary>
    /// The attribute only declares the intended source and target types for tooling; Convert
    /// accepts any object and does not depend on it.
    /// </summary>
    [ValueConversion(typeof(TransferReason), typeof(string))]
    internal class IECTransferReasonToStringConverter : IValueConverter
    {
        /// <summary>
        /// Unboxes the value as a nullable TransferReason and chooses the text with a switch. The
        /// parameter and culture arguments are ignored, so the language comes only from the
        /// resource lookup.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return String.Empty;
            // With a nullable enum, `as` yields null for a boxed value of any other type, which
            // then ends at the empty-string return below.
            var ktype = value as TransferReason?;
            if (ktype != null)
            {
                var ri = ktype.Value;
                switch (ri)
                {
                    case TransferReason.None: return Resources.TransferReasonNone;
                    case TransferReason.Cyclic: return Resources.TransferReasonCyclic;
                    case TransferReason.FonScan: return Resources.TransferReasonFonScan;
                    case TransferReason.Spont: return Resources.TransferReasonSpont;
                    case TransferReason.Init: return Resources.TransferReasonInit;
                    case TransferReason.QData: return Resources.TransferReasonQData;
                    case TransferReason.Act: return Resources.TransferReasonAct;
                    case TransferReason.ActCon: return Resources.TransferReasonActCon;
                    case TransferReason.DeAct: return Resources.TransferReasonDeAct;
                    case TransferReason.DeActCon: return Resources.TransferReasonDeActCon;
                    case TransferReason.ActTerm: return Resources.TransferReasonActTerm;
                    case TransferReason.RemoteCmdRet: return Resources.TransferReasonRemoteCmdRet;
                    case TransferReason.LocalCmdRet: return Resources.TransferReasonLocalCmdRet;
                    case TransferReason.FileTransmit: return Resources.TransferReasonFileTransmit;
                    case TransferReason.GlobalPAnswer: return Resources.TransferReasonGlobalPAnswer;
                    case TransferReason.Group1PAnswer:
                    case TransferReason.Group2PAnswer:
                    case TransferReason.Group3PAnswer:
                    case TransferReason.Group4PAnswer:
                    case TransferReason.Group5PAnswer:
                    case TransferReason.Group6PAnswer:
                    case TransferReason.Group7PAnswer:
                    case TransferReason.Group8PAnswer:
                    case TransferReason.Group9PAnswer:
                    case TransferReason.Group10PAnswer:
                    case TransferReason.Group11PAnswer:
                    case TransferReason.Group12PAnswer:
                    case TransferReason.Group13PAnswer:
                    case TransferReason.Group14PAnswer:
                    case TransferReason.Group15PAnswer:
                    case TransferReason.Group16PAnswer:
                        // The number is the member's distance from Group1PAnswer plus one,
                        // computed on the enum's underlying values. Group1PAnswer gives 1, and
                        // Group16PAnswer gives 16 only while the sixteen members stay consecutive
                        // in the enum.
                        return String.Format(Resources.TransferReasonPAnswer, ri - TransferReason.Group1PAnswer + 1);
                    case TransferReason.GlobalCountersPAnswer: return Resources.TransferReasonGlobalCountersPAnswer;
                    case TransferReason.Group1CountersPAnswer:
                    case TransferReason.Group2CountersPAnswer:
                    case TransferReason.Group3CountersPAnswer:
                    case TransferReason.Group4CountersPAnswer:
                        // The same scheme applies to the four counter groups:
                        // Group1CountersPAnswer formats as 1, and each later member counts on from
                        // it.
                        return String.Format(Resources.TransferReasonCountersPAnswer, ri - TransferReason.Group1CountersPAnswer + 1);
                    case TransferReason.UnknownID: return Resources.TransferReasonUnknownID;
                    case TransferReason.UnknownTransReason: return Resources.TransferReasonUnknownTransReason;
                    case TransferReason.UnknownASDUAdress: return Resources.TransferReasonUnknownASDUAddress;
                    case TransferReason.UnknownObjectAdress: return Resources.TransferReasonUnknownObjectAddress;
                    case TransferReason.QFon: return Resources.TransferReasonQFon;
                    case TransferReason.Archive: return Resources.TransferReasonArchive;
                    case TransferReason.ArchiveRequest: return Resources.TransferReasonArchiveRequest;
                    case TransferReason.CurrentViaQueue: return Resources.TransferReasonCurrentViaQueue;
                    case TransferReason.ReadIU: return Resources.TransferReasonReadIU;
                    // A member without its own case, or an undefined numeric value, is shown by
                    // Enum.ToString as its name or as its number.
                    default: return ri.ToString();
                }
            }
            // Reached only for a non-null value of another type, since every TransferReason
            // returns from inside the switch.
            return String.Empty;
        }

        // Not need to convert back
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any binding that pushes a value back from the target ends in this throw, so the
            // converter suits only OneWay or OneTime bindings.
            throw new NotImplementedException();
        }
    }
}
