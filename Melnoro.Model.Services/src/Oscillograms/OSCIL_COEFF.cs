/*
 * Holds one analog channel's scale factor and skew, defaulting to factor 1 and skew 0.
 */
using System.Windows;

namespace Melnoro.Model.Services.Oscillograms
{
    public class OSCIL_COEFF
    {
        public OSCIL_COEFF()
        {
            Kf = 1;
            Skew = 0;
        }

        public float Kf { get; set; }

        public float Skew { get; set; }
    }
}
