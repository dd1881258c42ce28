namespace Melnoro.IKPBasis.ObjId.MP_04
{
    /// <summary>
    ///    Максимальное количество входных и выходных элементов для каждого типа модуля МР-04
    /// </summary>
    public enum ModuleLimits
    {
        /// <summary>
        /// Per-module channel counts by type; for example, a USO module has 8 TS, 4 TU and 8 TIT
        /// channels.
        /// </summary>
        ModTIT_TIT = 24,
        ModTU_TS = 18,
        ModTU_TU = 12,
        ModUSO_TU = 4,
        ModUSO_TS = 8,
        ModUSO_TIT = 8,
        ModTS_TS = 24
    }
}
