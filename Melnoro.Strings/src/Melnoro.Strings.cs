namespace Melnoro.Strings {
    
    
    /// <summary>
    /// Возможные языки текста.
    /// </summary>
    public enum LanguageType {
        
        /// <summary>
        /// Values are implicit 0, 1, 2; reordering members changes them.
        /// </summary>
        RU,
        
        EN,
        
        KZ,
    }
}
