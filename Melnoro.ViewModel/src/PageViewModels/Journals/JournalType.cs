/*
 * Journal kinds carry explicit, non-sequential codes, so int casts depend on these exact numbers,
 * while member order does not matter.
 */
namespace Melnoro.ViewModel.PageViewModels.Journals
{
    public enum JournalType
    {
        Events = 151,

        EventsIvke = 38,

        Tdiff = 150,

        TdiffIvke = 39,

        PkeDiff = 181,

        PkeFreq = 180,

        PkeSin = 182,        

        PkeSymm = 183,

        PkeRms = 184,

        #region ТУ
        /// <summary>
        /// Журнал ТУ
        /// </summary>
        tu = 44
        #endregion
    }


}
