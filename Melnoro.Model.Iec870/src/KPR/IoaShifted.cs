namespace Melnoro.Model.Iec870.KPR {
    // адреса, сдвинутые на адрессы примитивов
    public enum IoaShifted {
        /// <summary>
        /// Numbered protocol addresses sit above this base value, so that they do not overlap the
        /// primitive addresses.
        /// </summary>
        BaseAddress = 400,
        ShiftedSetsChName7old = 6596, //этот сдвиг не используется с 2022года
    }
}
