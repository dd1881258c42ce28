namespace Valnevia.Melnoro.Journals
{
    /// <summary>
    /// Индикатор состояния напряжения фазы     
    /// </summary>
    /// <remarks>                               
    /// PKE_STAT_VRMS_DOWN -- сниж. U (фаза)     
    /// PKE_STAT_VRMS_OFF  -- нет U  (фаза)       
    /// PKE_STAT_VRMS_OVER -- перен. U (фаза)    
    /// </remarks> 
    public enum ePkeStatVRms : int
    {
        //! сниж. U (фаза)
        Down = 0,
    
        //! нет U  (фаза)
        Off = 1,
    
        //! перен. U (фаза)
        Over = 2,
    }

}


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



    /// <summary>
    /// Симетричные составляющие       
    /// </summary>
    /// <remarks>
    /// брать everywhere(for ( ePkeSymm s = ePkeSymm.Begin; s &lt; ePkeSymm.Max; S++))
    /// </remarks>
    public enum ePkeSymm : int
    {
        /// <summary>
        /// Begin and K0u share the value 0; Max is 4, one past K2i, and is the exclusive loop
        /// bound.
        /// </summary>
        Begin = 0,
        K0u = 0,    ///<  Нулевая последовательность U 
        K2u = 1,    ///<  Обратная последовательность U  
        K0i = 2,    ///<  Нулевая последовательность I   
        K2i = 3,    ///<  Обратная последовательность I  
        Max = 4,    ///<  extremu( for ( ePkeSymm s = ePkeSymm.Begin; s < ePkeSymm.Max; S++))
    }


}
