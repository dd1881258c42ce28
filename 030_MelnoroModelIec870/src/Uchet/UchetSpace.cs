namespace Melnoro.Model.Iec870.Uchet {
    /// <summary>
    /// Пространства имен в базе данных. В настоящее время два (DOS, GOST)
    /// </summary>
    public enum UchetSpace {
        /// <summary>
        /// пространство для объектов DOS.
        /// </summary>
        DOS = 0,
        /// <summary>
        /// по внешнему номер объекта
        /// </summary>
        ByObjectNumber,
        /// <summary>
        /// по внутреннему номеру объекта
        /// </summary>
        ByObjectId,
        /// <summary>
        /// Неопределенное пространство для заполнения по умолчанию
        /// </summary>
        Unknown,
        /// <summary>
        /// пространство для объектов GOST
        /// </summary>
        GOST,
        /// <summary>
        /// Its value is implicitly 5, following GOST. Inserting members earlier would shift it.
        /// </summary>
        GOST_PRDATA,
    }
}
