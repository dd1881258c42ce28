/*
 * Time encodings a controller converter can select, including an IEC 60870 option.
 */
namespace Melnoro.Import.OPC.Model.Converters.Controller
{
    internal enum EFormatTime
    {
        None,
        Unix4,
        Unix5Ms,
        IEC60870,
    }
}
