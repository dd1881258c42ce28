using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Grid.Commands;
using Melnoro.CfgFiles;
using Melnoro.CfgFiles.Common.Wrappers.MelnoroProject;
using Melnoro.IKPBasis.ObjId;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.Channels;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services.ConfigurationController;
using Melnoro.Model.Services.IEC60870;
using lib60870;
using Xunit;
using KpModel = Melnoro.Tests.CfgFiles.QnxLinuxCfgTests.Model;

namespace Melnoro.Tests.Services
{
    /// <summary>
    /// The command pipeline as the configurator runs it: CommandFactory builds a command from the dictionary's command
    /// definitions, CommandManager (registered as ViewModelLocator registers it) hands it to its executor and the
    /// direct channel, which talks FTP and Telnet to a QNX controller (the stand-in) at the agent's Host.
    /// </summary>
    [Collection("SimpleIoc")]
    public class CommandPipelineTests : StandInTests
    {
        public CommandPipelineTests() : base("melnoro-cmd-")
        {
        }

        private sealed class Pipeline : IDisposable
        {
            public readonly KpModel Model = new KpModel();
            public readonly CommandManager Manager;
            public readonly IObjectBase Agent;

            public readonly AgentController AgentModel;

            /// <summary> An MP-04 (QNX) on the direct channel, or with iecPort a KPR-01M (Linux) on the IEC channel whose agent connects there. </summary>
            public Pipeline(int ftpPort, int telnetPort, int iecPort = 0)
            {
                var settings = new ConfigurationProject { AppConfig_Protocol_FTP_PortNumber = ftpPort, AppConfig_Protocol_Telnet_PortNumber = telnetPort, AppConfig_Protocol_TCP_Timeout_MS = 3000 };
                SimpleIoc.Default.Register(() => settings);
                var manager = new CommandManager(SimpleIoc.Default.GetInstance<IAddressSpace>(), Model.Workspace);
                SimpleIoc.Default.Register<ICommandManager>(() => manager);
                SimpleIoc.Default.Register<ICommandManagerTimeout>(() => manager);
                Manager = (CommandManager)ServiceLocator.Current.GetInstance<ICommandManager>();
                // the executors, registered as ViewModelLocator registers them before the view models
                typeof(Melnoro.ViewModel.ViewModelLocator).GetMethod("RegisterCommandExecutors", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                if (iecPort == 0)
                {
                    AgentModel = Model.AddMp04().Agent;
                    AgentModel.Host = "127.0.0.1";
                }
                else
                {
                    var iecChannel = Space.AddObject(Model.Root, (int)ObjectConsts.MelnoroIecConnect);
                    var iec = (AgentControllerIEC)Model.AddController(ObjectConsts.MelnoroControllerKPR01M, iecChannel).Agent;
                    iec.HostParam.Set("127.0.0.1");
                    iec.ConnectionType = KP_EthernetConnectionType.IEC101_104;
                    iec.TCPIPPortParam.Set(iecPort);
                    AgentModel = iec;
                }
                Agent = AgentModel.Object;
            }

            public IAddressSpace Space => ServiceLocator.Current.GetInstance<IAddressSpace>();

            public IObjectCommand Run(IObjectCommand command)
            {
                var done = new ManualResetEventSlim();
                EventHandler<CommandCompletedEventArgs> handler = (s, e) => { if (e.Command == command) done.Set(); };
                Manager.CommandCompleted += handler;
                Assert.True(Manager.PushCommand(command));
                Assert.True(done.Wait(30000), command.CommandData.Definition.Name + " did not complete");
                Manager.CommandCompleted -= handler;
                return command;
            }

            /// <summary> Runs a service to its end, as its progress window does. </summary>
            public T Run<T>(T service) where T : ServiceBase
            {
                var done = new ManualResetEventSlim();
                service.Completed += (s, e) => done.Set();
                service.Run();
                Assert.True(done.Wait(30000), service.GetType().Name + " did not complete");
                return service;
            }

            public void Dispose()
            {
                Manager.Dispose();
                Model.Dispose();
            }
        }

        /// <summary> A file sent to the controller, read back, a command line run on it with its output, and the file removed. </summary>
        [Fact]
        public void FileIsSentReadBackAndRemovedAndACommandLineRuns()
        {
            int ftp = _controller.StartFtp(0, "root", "1");
            int telnet = _controller.StartTelnet(0, "root", "1", false);
            using (var p = new Pipeline(ftp, telnet))
            {
                var content = Encoding.ASCII.GetBytes("[Main]\nCutLength=100\n");
                var send = CommandFactory.CreateSendFileCommand(p.Space, p.Agent, "/etc/cfg/link.ini", content);
                // not run yet: queued, not completed
                Assert.Equal(CommandResult.Queued, send.Result);
                Assert.False(send.IsCompleted());
                p.Run(send);
                Assert.Equal(CommandResult.Successed, send.Result);
                Assert.Equal(content, File.ReadAllBytes(Path.Combine(_dir, "etc", "cfg", "link.ini")));

                var read = p.Run(CommandFactory.CreateRecieveFileCommand(p.Space, p.Agent, "/etc/cfg/link.ini"));
                Assert.Equal(CommandResult.Successed, read.Result);
                Assert.Equal(content, read.ResultData.Get<byte[]>(PropertyType.C_PropType_Configuration_Data, null));

                var cmd = p.Run(CommandFactory.CreateCommandLineCommand(p.Space, p.Agent, true, false, "cat /etc/cfg/link.ini"));
                Assert.Equal(CommandResult.Successed, cmd.Result);
                Assert.Contains("CutLength=100", cmd.ResultData.Get(PropertyType.CMD_STR_STDOUT, string.Empty));

                var remove = p.Run(CommandFactory.CreateRemoveFileCommand(p.Space, p.Agent, "/etc/cfg/link.ini"));
                Assert.Equal(CommandResult.Successed, remove.Result);
                Assert.False(File.Exists(Path.Combine(_dir, "etc", "cfg", "link.ini")));
            }
        }
    
        /// <summary>
        /// A file the controller does not have is read without data (so the file cache drops it), and a command line
        /// that the controller refuses (the agent's password is not the controller's) ends Failed with no output.
        /// </summary>
        [Fact]
        public void AMissingFileReadsEmptyAndARefusedCommandLineFails()
        {
            int ftp = _controller.StartFtp(0, "root", "1");
            int telnet = _controller.StartTelnet(0, "root", "other", false);
            using (var p = new Pipeline(ftp, telnet))
            {
                var read = p.Run(CommandFactory.CreateRecieveFileCommand(p.Space, p.Agent, "/etc/cfg/absent.ini"));
                Assert.Equal(CommandResult.Successed, read.Result);
                Assert.False(read.ResultData[PropertyType.C_PropType_Configuration_Data].Assigned);

                var cmd = p.Run(CommandFactory.CreateCommandLineCommand(p.Space, p.Agent, true, false, "echo x"));
                Assert.Equal(CommandResult.Failed, cmd.Result);
                Assert.Equal(string.Empty, cmd.ResultData.Get(PropertyType.CMD_STR_STDOUT, string.Empty));
            }
        }

        /// <summary>
        /// An FTP server that takes the connection but does not answer: the file command ends Failed once the FTP client
        /// gives the connection up, and the controller's next command still runs.
        /// </summary>
        [Fact]
        public void AFileCommandFailsWhenTheFtpServerDoesNotAnswerAndTheNextCommandRuns()
        {
            var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            int telnet = _controller.StartTelnet(0, "root", "1", false);
            using (var p = new Pipeline(((System.Net.IPEndPoint)silent.LocalEndpoint).Port, telnet))
            {
                var read = p.Run(CommandFactory.CreateRecieveFileCommand(p.Space, p.Agent, "/etc/cfg/link.ini"));
                Assert.Equal(CommandResult.Failed, read.Result);

                var cmd = p.Run(CommandFactory.CreateCommandLineCommand(p.Space, p.Agent, true, false, "echo x"));
                Assert.Equal(CommandResult.Successed, cmd.Result);
            }
            silent.Stop();
        }

        /// <summary>
        /// A controller whose shell logs in but does not answer a command line (one that runs longer than the answer
        /// time): the command ends Failed once it and its two repeats have each waited the answer time, and the
        /// controller's next command runs.
        /// </summary>
        [Fact]
        public void ACommandLineTheControllerDoesNotAnswerFailsAfterItsRepeats()
        {
            var silent = Melnoro.Tests.Protocols.QnxTests.SilentShell();
            using (var p = new Pipeline(0, ((System.Net.IPEndPoint)silent.LocalEndpoint).Port))
            {
                var cmd = p.Run(CommandFactory.CreateCommandLineCommand(p.Space, p.Agent, true, false, "tar -czf /tmp/all.tgz /"));
                Assert.Equal(CommandResult.Failed, cmd.Result);
                Assert.Equal(string.Empty, cmd.ResultData.Get(PropertyType.CMD_STR_STDOUT, string.Empty));
            }
            silent.Stop();
        }

        /// <summary>
        /// A command line cancelled while the channel is still reaching the controller's Telnet (a port that takes no
        /// connection just then: its queue of connections is full) stays Canceled when the failed attempt is reported.
        /// </summary>
        [Fact]
        public void ACommandLineCancelledWhileTheControllerIsReachedStaysCanceled()
        {
            var busy = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            busy.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0));
            busy.Listen(0);
            int port = ((System.Net.IPEndPoint)busy.LocalEndPoint).Port;
            // connections that fill the port's queue: the last one is not taken
            var waiting = new List<System.Net.Sockets.Socket>();
            for (bool taken = true; taken && waiting.Count < 10;)
            {
                var c = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                taken = c.BeginConnect(System.Net.IPAddress.Loopback, port, null, null).AsyncWaitHandle.WaitOne(300);
                waiting.Add(c);
            }
            using (var p = new Pipeline(0, port))
            {
                var cmd = CommandFactory.CreateCommandLineCommand(p.Space, p.Agent, true, false, "echo x");
                var done = new ManualResetEventSlim();
                EventHandler<CommandCompletedEventArgs> handler = (s, e) => { if (e.Command == cmd) done.Set(); };
                p.Manager.CommandCompleted += handler;
                Assert.True(p.Manager.PushCommand(cmd));
                // the channel tries the port for half a second before it reports the attempt failed
                System.Threading.Thread.Sleep(200);
                p.Manager.CancelCommand(cmd);
                Assert.True(done.Wait(5000));
                System.Threading.Thread.Sleep(1500);
                Assert.Equal(CommandResult.Canceled, cmd.Result);
                p.Manager.CommandCompleted -= handler;
            }
            foreach (var c in waiting) c.Close();
            busy.Close();
        }

        /// <summary>
        /// A Linux controller (KPR-01M) on the IEC channel: a parameter written through the pipeline (DirectChannelIEC),
        /// read back with others by ParametersReader, a TU sent through the pipeline and one by TUWriter, all landing in
        /// the controller (the stand-in's IEC 60870-5-104 server).
        /// </summary>
        [Fact]
        public void ParametersAndTuGoThroughTheIecChannelOfALinuxController()
        {
            int iec = _controller.StartIec104(0, 1, null);
            var kept = new ParamVariant();
            kept.SetValue(0xDEADBEEFu);
            _controller.State.Set(501, kept);
            using (var p = new Pipeline(0, 0, iec))
            {
                var write = p.Run(CommandFactory.CreateWriteParameterCommand(p.Space, p.Agent, 500, 12.5f));
                Assert.Equal(CommandResult.Successed, write.Result);
                Assert.Equal(12.5f, _controller.State.Get(500).Value);

                var reader = p.Run(new ParametersReader(new uint[] { 500, 501 }, p.AgentModel, ServiceLocator.Current, 1, KP_HotReserveType.MainController));
                Assert.True(reader.Succeded, reader.ErrorMessage);
                Assert.Null(reader.ErrMsgs);
                Assert.Equal(12.5f, reader.ReadResult[500]);
                Assert.Equal(0xDEADBEEFu, reader.ReadResult[501]);

                var tu = p.Run(CommandFactory.CreateSendCommandTUCommand(p.Space, p.Agent, 10950, true, false));
                Assert.Equal(CommandResult.Successed, tu.Result);
                Assert.True(_controller.State.Get(10950).ToBool());

                var writer = p.Run(new TUWriter(p.AgentModel, 10951, true, ServiceLocator.Current, 1));
                Assert.True(writer.Succeded, writer.ErrorMessage);
                Assert.True(_controller.State.Get(10951).ToBool());
            }
        }

        /// <summary>
        /// A TU command that carries no value (no configuration data) goes to the controller as off, the state its
        /// executor takes for a missing value, and ends.
        /// </summary>
        [Fact]
        public void ATuWithoutAValueGoesAsOff()
        {
            int iec = _controller.StartIec104(0, 1, null);
            using (var p = new Pipeline(0, 0, iec))
            {
                var tu = ObjectCommandFactory.Create(p.Space, p.Agent, CommandType.SendCommandTu);
                tu.CommandData.Set(PropertyType.MelnoroAddr, 10950u);
                Assert.Equal(CommandResult.Successed, p.Run(tu).Result);
                Assert.False(_controller.State.Get(10950).ToBool());
            }
        }

        /// <summary>
        /// The reserve kit of a Linux hot-standby pair on the IEC channel: after a TU to the main controller, a TU for the
        /// reserve one (the manager's role set to it, as the terminal and TU pages set it) reaches the reserve kit (its
        /// stand-in on the agent's second host, 127.0.0.2), not the main one.
        /// </summary>
        [Fact]
        public void AReserveKitTuAfterAMainKitOneReachesTheReserveController()
        {
            int iec = _controller.StartIec104(0, 1, null);
            var reserve = new Controller.StandIn(new Controller.ControllerState(_dir + "-reserve"), System.Net.IPAddress.Parse("127.0.0.2"));
            try
            {
                reserve.StartIec104(iec, 1, null);
                using (var p = new Pipeline(0, 0, iec))
                {
                    ((AgentControllerIEC)p.AgentModel).SecondHostParam.Set("127.0.0.2");
                    Assert.Equal(CommandResult.Successed, p.Run(CommandFactory.CreateSendCommandTUCommand(p.Space, p.Agent, 10950, true, false)).Result);
                    p.Manager.SetHotReserveType(KP_HotReserveType.Reserve);
                    Assert.Equal(CommandResult.Successed, p.Run(CommandFactory.CreateSendCommandTUCommand(p.Space, p.Agent, 10951, true, false)).Result);
                    Assert.Null(_controller.State.Get(10951));
                    Assert.True(reserve.State.Get(10951).ToBool());
                }
            }
            finally
            {
                reserve.Stop();
                Directory.Delete(reserve.State.Directory, true);
            }
        }

        /// <summary>
        /// A parameter the controller does not have: ParametersReader still completes (it gathers what it can) but names
        /// the failure and keeps no value for it.
        /// </summary>
        [Fact]
        public void AParameterTheLinuxControllerLacksIsReportedAndLeftOut()
        {
            int iec = _controller.StartIec104(0, 1, null);
            using (var p = new Pipeline(0, 0, iec))
            {
                var reader = p.Run(new ParametersReader(new uint[] { 777 }, p.AgentModel, ServiceLocator.Current, 1, KP_HotReserveType.MainController));
                Assert.Single(reader.ErrMsgs);
                Assert.Null(reader.ReadResult[777]);
            }
        }

        /// <summary>
        /// The command manager disposed while a file read runs on a Linux controller's IEC channel (a data-exchange monitor's
        /// scan at the program's end): the channel's close waits for the read, which ends, and the dispose ends.
        /// </summary>
        [Fact]
        public void ManagerDisposedWhileAnIecFileReadRunsEnds()
        {
            var p = new Pipeline(0, 0, _controller.StartIec104(0, 1, null));
            var read = CommandFactory.CreateRecieveFileCommand(p.Space, p.Agent, "/ram/rdu0.log.txt");
            p.Manager.PushCommand(read);
            Assert.True(SpinWait.SpinUntil(() => read.Result == CommandResult.Processing, 30000));
            Assert.True(System.Threading.Tasks.Task.Run(() => p.Dispose()).Wait(30000), "the dispose did not end");
        }

        /// <summary>
        /// The controller's time: a Linux controller's is set over IEC (as the time page's "set" does) and read back as
        /// parameter 1305 (as its "read" does); a QNX controller's is set by the command line the service page sends.
        /// </summary>
        [Fact]
        public void ControllerTimeIsSetAndReadOverIecAndSetOnQnx()
        {
            var time = DateTime.Now.AddDays(3).AddHours(5);
            int iec = _controller.StartIec104(0, 1, null);
            using (var p = new Pipeline(0, 0, iec))
            {
                var agent = (AgentControllerIEC)p.AgentModel;
                Assert.True(IECConnectionService.WriteTime(agent, KP_HotReserveType.MainController, time));
                Assert.True(IECConnectionService.ReadParameters(agent, KP_HotReserveType.MainController,
                    new Dictionary<int, TypeSurvey> { { 1305, TypeSurvey.TYPEPARAM_Time } }, out var values, out var error), error);
                var read = Assert.IsType<ParamVariantWithDateTime>(values[1305]);
                Assert.InRange((read.Timestamp - time).TotalSeconds, -1, 10);
            }

            int ftp = _controller.StartFtp(0, "root", "1");
            int telnet = _controller.StartTelnet(0, "root", "1", false);
            time = new DateTime(2031, 5, 6, 7, 8, 9);
            using (var p = new Pipeline(ftp, telnet))
            {
                var set = p.Run(CommandFactory.CreateCommandLineCommand(p.Space, p.Agent, false, false, string.Format(CommandFactory.SetTimeCommandLineTemplate, time)));
                Assert.Equal(CommandResult.Successed, set.Result);
                Assert.InRange((_controller.State.Now - time).TotalSeconds, -1, 10);
            }
        }

        /// <summary>
        /// Shell command lines run by SystemCommandsService on a Linux controller that takes terminal commands: each goes
        /// through the controller's command file over IEC, in order, and its output is kept.
        /// </summary>
        [Fact]
        public void SystemCommandsRunOnALinuxControllerAndKeepTheirOutput()
        {
            int iec = _controller.StartIec104(0, 1, null);
            using (var p = new Pipeline(0, 0, iec))
            {
                p.AgentModel.Physical.SetStoredCapabilities(true, KP_Capabilities.TerminalCommandsSend);
                var service = p.Run(new SystemCommandsService(p.AgentModel, new[] { "echo one", "echo two" }, ServiceLocator.Current));
                Assert.True(service.Succeded, service.ErrorMessage);
                Assert.Equal(new[] { "one\n", "two\n" }, service.ResultsCommands);
            }
        }

        /// <summary>
        /// A TU on a QNX controller goes as the TU pages send it: the command line TelecontrolCommand makes for the
        /// module's output (the controller's melnoro utility with user, PC and the output's object id), run through
        /// the pipeline; the controller runs it and its answer is read as the command's output.
        /// </summary>
        [Fact]
        public void ATuOnAQnxControllerGoesAsItsCommandLine()
        {
            int ftp = _controller.StartFtp(0, "root", "1");
            int telnet = _controller.StartTelnet(0, "root", "1", false);
            using (var p = new Pipeline(ftp, telnet))
            {
                var kp = p.AgentModel.Physical;
                var module = p.Space.AddObject(kp.EquipmentSetObject(), p.Model.Dictionary.GetObjectByID(239613), "Модуль ТУ 1", new PropertyValue(PropertyType.ObjectNumber, 1));
                var outputObject = p.Space.AddObject(module, p.Model.Dictionary.GetObjectByID(239633), "Выход ТУ 1", new PropertyValue(PropertyType.ObjectNumber, 1));
                var moduleAgent = p.Space.AddObject(kp.Object, p.Model.Dictionary.GetObjectByID(239623), "Модуль ТУ 1", new PropertyValue(PropertyType.ObjectNumber, 1));
                p.Space.AddLink(moduleAgent, module, Relation.Attach);
                p.Model.Workspace.RefreshController(kp);
                var output = Assert.IsAssignableFrom<InputOutput>(p.Model.Workspace.ModelByObject(outputObject));

                var line = new TelecontrolCommand(output.Parent as Device, output, true, "operator", "PC1").ToString();
                var tu = p.Run(CommandFactory.CreateCommandLineCommand(p.Space, p.Agent, true, false, line));
                Assert.Equal(CommandResult.Successed, tu.Result);
                Assert.Contains("Result=OK", tu.ResultData.Get(PropertyType.CMD_STR_STDOUT, string.Empty));
                // the object id is the output's TU pin (module, device, pin) typed as a TU output
                var pin = output.GetToiCommand();
                Assert.Equal(1, _controller.State.TuCommands[new TOI(pin.Module, pin.Devnum, ETypePin.OutputTU, pin.Pinnum).ToStringNumericTObjId()]);
            }
        }

        /// <summary>
        /// The channel a controller is reached on (GetLogicalChannel) is its server channel, so the OPC file services
        /// pick the OPC server by it: Direct on the direct channel, OPC3 on an OPC channel.
        /// </summary>
        [Fact]
        public void AControllersChannelIsTheServerChannelItsAgentIsOn()
        {
            using (var model = new KpModel())
            {
                var direct = model.AddMp04();
                var opc = model.AddController(ObjectConsts.MelnoroControllerKPR01M, ServiceLocator.Current.GetInstance<IAddressSpace>().AddObject(model.Root, (int)ObjectConsts.MelnoroOpc3Connect));
                Assert.Equal(CH_Types.Direct, direct.ConnectionChannelType());
                Assert.Equal(CH_Types.OPC3, opc.ConnectionChannelType());
                Assert.Equal(OPCType.OPCv3, opc.Agent.ConnectionChannelType().ToOPCType());
            }
        }
    }
}
