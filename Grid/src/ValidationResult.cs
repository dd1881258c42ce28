namespace Grid
{
    /// <summary>
    /// Указывает на ошибку, с которой неазможно было выополниь ресйерлизацию
    /// </summary>
    public enum ValidationResult
    {
        /// <summary>
        /// Valid is zero, the default, so an unset field reads as Valid.
        /// </summary>
        Valid,
        Invalid,
        OutOfRange,
        TooLong,
        TooShort,
        /// <summary>
        /// The value is not one the definition knows, so the default is put in its place.
        /// </summary>
        UndefinedValue
    }
}
