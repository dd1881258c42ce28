namespace Valnevia.Melnoro.Journals
{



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
