/*
 * Base for oscillogram-to-COMTRADE converters, holding the channel-name traits.
 */
using System.Windows;

namespace Melnoro.Model.Services.Oscillograms
{
    public class OscillogramToComtradeBase
    {
        public ComtradeTraitsExtended ComtradeTraits { get; set; }

        protected void SetDefault(string defaultName, ref OscillogramChannelName x)
        {
            // A null channel or one that already has a name is left unchanged.
            if (x == null || !string.IsNullOrWhiteSpace(x.Name))
                return;

            x.Name = defaultName;
        }
    }
}
