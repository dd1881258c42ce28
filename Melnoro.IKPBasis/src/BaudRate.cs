namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Скорость передачи последовательного порта, бод (значение члена - скорость)
    /// </summary>
    public enum BaudRate
    {
        b9600 = 9600,
    }
}
