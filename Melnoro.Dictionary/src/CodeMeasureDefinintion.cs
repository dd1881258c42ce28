using Grid;

namespace Melnoro.Dictionary
{
    /// <summary>
    /// Kinds of measurement in a device template: the definitions MeasuareTemplate gives a
    /// measurement (a journal event, an analog or a discrete signal), and the DicUserID 155 that
    /// marks a telesignal (ТС) object or property of the template.
    /// </summary>
    public static class CodeMeasureDefinintion
    {
        public const ObjectConsts ID_истор_событие = ObjectConsts.Signal_Journal;
        public const ObjectConsts ID_теор_аналог = ObjectConsts.Signal_Analog;
        public const ObjectConsts ID_теор_дискрет = ObjectConsts.Signal_Discrete;
        public const int ID_ТС = 155;
    }
}
