using System.Linq;
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.InternalMeasurements;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    public partial class ControllerWindowTests
    {
        /// <summary>
        /// A КПР-01М with its common configuration (its TIT measurements, the workspace adds them) and a primary current
        /// of 600 A: its I/O page's internal TIT tab shows the phase A current's aperture against that range with its
        /// unit (InputTitViewModel.RelativeDeviationString in its template with the unit), and an aperture below the
        /// current's lower limit (0.05 %) set there is kept at the limit.
        /// </summary>
        [Fact]
        public void KprTitInputPageShowsAndKeepsItsApertureLimitAndUnits()
        {
            var kpr = (ControllerKPR01M)AddLinuxController(_controller.StartIec104(0, 1, null));
            kpr.SetStoredCapabilities(true, KP_Capabilities.ConfigCommon);
            kpr.Type = "КПР-01М-5(10)-230-3R2EG-ИП220";
            kpr.Accession.PrimaryCurrent = 600;
            kpr.InputOutputs<InputTIT_KPR>().Single().RelativeDeviation = 1;
            OpenControllerWindow();
            var page = Config.Tabs.OfType<InOutPutViewModel>().Single();
            Config.SelectedTab = page;
            var ia = page.Tabs.OfType<InputsTITKPViewModel>().Single().Input.Single();
            Assert.Equal(Melnoro.Strings.Properties.Resources.FromEqualTemplateExtended, ia.RelativeDeviationString);

            ia.RelativeDeviation.Set(0.01);
            Assert.Equal(0.05, kpr.InputOutputs<InputTIT_KPR>().Single().RelativeDeviation);
        }
    }
}
