using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Commands;
using lib60870;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.Identification;
using Melnoro.Logic.KP;
using Melnoro.Model.Services.ConfigurationController;
using Melnoro.Model.Services.IEC60870;
using Xunit;
using KpModel = Melnoro.Tests.CfgFiles.QnxLinuxCfgTests.Model;

namespace Melnoro.Tests.Services
{
    /// <summary>
    /// The services of Melnoro.Model.Services that talk to a Linux controller over IEC 60870-5-104, run as the configurator's hot-standby
    /// dialog runs them (the IEC and the configuration controller's ConfigReaderWriter on a direct address), against
    /// the controller stand-in.
    /// </summary>
    [Collection("SimpleIoc")]
    public class ChannelServicesTests : StandInTests
    {
        private const int HotReserveActivity = 3961, HotReserveKit = 3960;
        private readonly int _port;

        public ChannelServicesTests() : base("melnoro-svc-")
        {
            _port = _controller.StartIec104(0, 1, "000000");
        }

        /// <summary> The model with the command manager the services take, registered as the configurator registers it (ViewModelLocator). </summary>
        private static KpModel NewModel()
        {
            var model = new KpModel();
            SimpleIoc.Default.Register<ICommandManagerTimeout>(() => new CommandManager(SimpleIoc.Default.GetInstance<IAddressSpace>(), model.Workspace));
            return model;
        }

        private void SetFirmwareFunctions(ESWFunctions functions)
        {
            var value = new ParamVariant();
            value.SetValue((uint)functions);
            _controller.State.Set((int)ServiceDeviceInfo.DeviceInfoIECAddresses[ServiceDeviceInfo.DeviceInfo.DeviceInfoValueType.FirmwareFunctionsKPR], value);
        }

        private global::Melnoro.Model.Services.IEC60870.ConfigReaderWriter RunHotReserve(ConfigOperationType operation)
        {
            var service = new global::Melnoro.Model.Services.IEC60870.ConfigReaderWriter(1, "127.0.0.1", _port, _dir, ServiceLocator.Current, operation);
            Run(service);
            return service;
        }

        /// <summary>
        /// Hot standby switched on and off on a controller that has the function: the activity flag is written
        /// (with the kit number when switching on), and the state read back is Enabled, then Disabled.
        /// </summary>
        [Fact]
        public void HotStandbyIsSwitchedOnAndOffAndReadBack()
        {
            using (NewModel())
            {
                SetFirmwareFunctions(ESWFunctions.HOT_STANDBY);

                var enable = RunHotReserve(ConfigOperationType.HotReserveEnable);
                Assert.True(enable.Succeded, enable.ErrorMessage);
                Assert.Equal(HotReserveState.Enabled, enable.KPHotReserveState);
                Assert.Equal(1, _controller.State.Get(HotReserveActivity).ToInt());
                Assert.NotNull(_controller.State.Get(HotReserveKit));

                var info = RunHotReserve(ConfigOperationType.HotReserveInfo);
                Assert.True(info.Succeded, info.ErrorMessage);
                Assert.Equal(HotReserveState.Enabled, info.KPHotReserveState);

                var disable = RunHotReserve(ConfigOperationType.HotReserveDisable);
                Assert.True(disable.Succeded, disable.ErrorMessage);
                Assert.Equal(HotReserveState.Disabled, disable.KPHotReserveState);
                Assert.Equal(0, _controller.State.Get(HotReserveActivity).ToInt());
                Assert.Equal(HotReserveState.Disabled, RunHotReserve(ConfigOperationType.HotReserveInfo).KPHotReserveState);
            }
        }

        /// <summary>
        /// A controller whose firmware lacks hot standby: nothing is written, the service fails and the state is
        /// NotAvailable (not the Disabled of a controller that has the function switched off).
        /// </summary>
        [Fact]
        public void HotStandbyOnAControllerWithoutTheFunctionIsNotAvailable()
        {
            using (NewModel())
            {
                SetFirmwareFunctions(ESWFunctions.VALNEVIA_OS_LINUX | ESWFunctions.NET_CONF);

                var enable = RunHotReserve(ConfigOperationType.HotReserveEnable);
                Assert.False(enable.Succeded);
                Assert.Equal(HotReserveState.NotAvailable, enable.KPHotReserveState);
                Assert.Null(_controller.State.Get(HotReserveActivity));
            }
        }

        /// <summary>
        /// Custom parameters written to a controller on a direct address and read back, as the hot-standby dialog
        /// reads the identify, status and service-mode words (ConfigurationController's ConfigReaderWriter).
        /// </summary>
        [Fact]
        public void CustomParametersAreWrittenAndReadBackOnADirectAddress()
        {
            using (NewModel())
            {
                var status = new ParamVariant();
                status.SetValue(0x1234u);
                var mode = new ParamVariant();
                mode.SetValue((ushort)1);
                var write = new global::Melnoro.Model.Services.ConfigurationController.ConfigReaderWriter(1, "127.0.0.1", _port, _dir,
                    ServiceLocator.Current, ConfigOperationType.WriteCustomParameters,
                    new Dictionary<int, ParamVariant> { { 3970, status }, { 3971, mode } });
                Assert.True(Run(write), write.ErrorMessage);
                Assert.Equal(0x1234u, _controller.State.Get(3970).ToUInt());

                var read = new global::Melnoro.Model.Services.ConfigurationController.ConfigReaderWriter(1, "127.0.0.1", _port, _dir,
                    ServiceLocator.Current, ConfigOperationType.ReadCustomParameters, null,
                    new Dictionary<int, TypeSurvey> { { 3970, TypeSurvey.Basic }, { 3971, TypeSurvey.Basic } });
                Assert.True(Run(read), read.ErrorMessage);
                Assert.Equal(0x1234u, read.CustomParameters[3970].ToUInt());
                Assert.True(read.CustomParameters[3971].ToBool());
            }
        }

        /// <summary> No controller on the address: the read fails with a message and gives no values. </summary>
        [Fact]
        public void CustomParametersReadFailsWithoutAController()
        {
            using (NewModel())
            {
                _controller.Stop();
                var read = new global::Melnoro.Model.Services.ConfigurationController.ConfigReaderWriter(1, "127.0.0.1", _port, _dir,
                    ServiceLocator.Current, ConfigOperationType.ReadCustomParameters, null,
                    new Dictionary<int, TypeSurvey> { { 3970, TypeSurvey.Basic } });
                Assert.False(Run(read));
                Assert.True(read.CustomParameters.IsNullOrEmpty());
            }
        }
    }
}
