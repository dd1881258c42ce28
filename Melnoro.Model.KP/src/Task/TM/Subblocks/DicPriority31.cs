namespace Melnoro.Model.KP.Task.TM.Subblocks
{
    /// <summary>
    /// Приоритет сигнала входа субблока ТС (2 бита в уставках входа).
    /// </summary>
    public enum DicPriority31
    {
        Low = 0,
        High = 1,
        Maksimum = 2
    }
}
