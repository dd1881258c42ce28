using System;
using System.Globalization;
using System.Windows.Data;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.Strings.Properties;

namespace Melnoro.View.Converters
{
    /// <summary>
    /// Turns an IEC 60870 transfer reason into localized text for one-way display bindings.
    /// </summary>
    [ValueConversion(typeof(TransferReason), typeof(string))]
    internal class IECTransferReasonToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-TransferReason value shows as an empty string rather than failing.
            if (value == null) return String.Empty;
            // The cast to a nullable enum yields null for any other type, including a boxed int.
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
                    // The sixteen group answers share one format string, so the members must stay
                    // consecutive from PAnswer1 for the number to be right.
                    case TransferReason.PAnswer1:
                    case TransferReason.PAnswer2:
                    case TransferReason.PAnswer3:
                    case TransferReason.PAnswer4:
                    case TransferReason.PAnswer5:
                    case TransferReason.PAnswer6:
                    case TransferReason.PAnswer7:
                    case TransferReason.PAnswer8:
                    case TransferReason.PAnswer9:
                    case TransferReason.PAnswer10:
                    case TransferReason.PAnswer11:
                    case TransferReason.PAnswer12:
                    case TransferReason.PAnswer13:
                    case TransferReason.PAnswer14:
                    case TransferReason.PAnswer15:
                    case TransferReason.PAnswer16:
                        // Gives the 1-based group number, for example PAnswer3 minus PAnswer1 plus
                        // 1 is 3.
                        return String.Format(Resources.TransferReasonPAnswer, ri - TransferReason.PAnswer1 + 1);
                    case TransferReason.GlobalCountersPAnswer: return Resources.TransferReasonGlobalCountersPAnswer;
                    case TransferReason.CountersPAnswer1:
                    case TransferReason.CountersPAnswer2:
                    case TransferReason.CountersPAnswer3:
                    case TransferReason.CountersPAnswer4:
                        // Same 1-based numbering over the four counter groups; CountersPAnswer4
                        // gives 4.
                        return String.Format(Resources.TransferReasonCountersPAnswer, ri - TransferReason.CountersPAnswer1 + 1);
                    case TransferReason.UnknownID: return Resources.TransferReasonUnknownID;
                    case TransferReason.UnknownTransReason: return Resources.TransferReasonUnknownTransReason;
                    case TransferReason.UnknownASDUAddress: return Resources.TransferReasonUnknownASDUAddress;
                    case TransferReason.UnknownObjectAddress: return Resources.TransferReasonUnknownObjectAddress;
                    case TransferReason.QFon: return Resources.TransferReasonQFon;
                    case TransferReason.Archive: return Resources.TransferReasonArchive;
                    case TransferReason.ArchiveRequest: return Resources.TransferReasonArchiveRequest;
                    case TransferReason.CurrentViaQueue: return Resources.TransferReasonCurrentViaQueue;
                    case TransferReason.ReadIU: return Resources.TransferReasonReadIU;
                    // Any reason with no resource string shows its enum name, so a new member
                    // still displays.
                    default: return ri.ToString();
                }
            }
            return String.Empty;
        }

        // Not need to convert back
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way converter; a two-way binding throws here.
            throw new NotImplementedException();
        }
    }
}
