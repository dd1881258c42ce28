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
