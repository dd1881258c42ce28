namespace Valnevia.Melnoro.Journals
{
    /// <summary>
    /// Номера гармоник                         
    /// </summary>
    public enum HARM_INDEX : int
    {
        /// <summary>
        /// Begin and Summ share the value 0, so converting 0 to a name may give either one.
        /// </summary>
        Begin = 0,                  ///<  брать everywhere( for all_harms in HARM_INDEX.Begin..HARM_INDEX.End do...)
        Summ = 0,                   ///<  общий коэфф искажений
    
        /// <summary>
        /// Each harmonic's value is its number minus 1, for example H3 = 2 and H40 = 39.
        /// </summary>
        H2 = 1,                     ///<  вторая гармоника  
        H3 = 2,                     ///<  третья гармоника  
        H4 = 3,                     ///<  четвертая гармоника 
    
        H40 = 39,                   ///<  40 гармоника        
    
        /// <summary>
        /// End is 40, one past H40, and serves as the exclusive upper bound of a loop.
        /// </summary>
        End = Begin + 40,     ///<  экстремум			для проверок
    }
}
