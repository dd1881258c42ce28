using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.ViewModel.Main.Ribbon.Tabs;
using Melnoro.ViewModel.PageViewModels.Accounting;
using Melnoro.ViewModel.PageViewModels.CurrentData;
using Xunit;

namespace Melnoro.Tests.ViewModels
{
    /// <summary>
    /// The current data page's way to the accounting settings in the started program: the МП-04 with
    /// a meter that keeps accounting.
    /// </summary>
    public partial class ControllerWindowTests
    {
        /// <summary>
        /// With a meter of the МП-04 keeping accounting, the current data page warns of the controller's main
        /// accounting settings; its Settings button (CeeMainSettingsCommand) turns the window to the configuration tab
        /// and its accounting page, which edits the controller's common accounting settings.
        /// </summary>
        [Fact]
        public void CeeMainSettingsOfTheCurrentDataPageOpenTheAccountingSettings()
        {
            // a meter from the template library on the controller's first RS-485 port
            var space = SimpleIoc.Default.GetInstance<IAddressSpace>();
            space.TemplatesMeters(true).ToArray();
            var template = space.AddObject(space.MelnoroTemplates().Child(ObjectConsts.GroupUso), ObjectConsts.DeviceIU);
            template.Set(PropertyType.TemplateCsv, "SET4TM03");
            SimpleIoc.Default.GetInstance<Workspace>().AddObjectAsTemplate(Kp.Object, template, template, Kp.Interfaces().OfType<Melnoro.Model.KP.Interfaces.InterfaceRS485>().First());
            Assert.True(((Melnoro.Model.KP.Task.Meter)Kp.Agents<AgentMeter>().Single().Device).SupportAccounting);

            var ribbon = OpenControllerWindow(Qnx);
            ribbon.SelectedTab = ribbon.Tabs.OfType<CurrentDataTabViewModel>().Single();
            var page = SimpleIoc.Default.GetInstance<CurrentDataMainViewModel>();
            Assert.True(page.IsSelected);
            Assert.True(page.WarningCeeMainSettingsVisible);

            page.CeeMainSettingsCommand.Execute(null);

            Assert.Equal(TagID.ConfigurationTab, ribbon.SelectedTab.Function);
            var accounting = Assert.IsType<ConfigAccountingViewModel>(Config.SelectedTab);
            Assert.True(accounting.IsSelected);
            Assert.IsType<CommonAccountingConfigViewModel>(accounting.Content);
            Assert.Equal(Melnoro.Strings.Properties.Resources.AccountingCEE, accounting.Title);
        }
    }
}
