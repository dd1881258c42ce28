/*
 * Adds a bay name and a bay type name to the COMTRADE traits.
 */
namespace Melnoro.Model.Services.Oscillograms
{
    public class ComtradeTraitsExtended : ComtradeTraits
    {
        public string BayName { get; set; }
        public string BayTypeName { get; set; }
    }
}
