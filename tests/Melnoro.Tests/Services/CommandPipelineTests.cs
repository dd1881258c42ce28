using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Grid;
using Grid.Commands;
using Melnoro.CfgFiles.Common.Wrappers.MelnoroProject;
using Melnoro.Model.Services.Commands;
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
    public class CommandPipelineTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "melnoro-cmd-" + Guid.NewGuid().ToString("N"));
        private readonly Controller.StandIn _controller;

        public CommandPipelineTests()
        {
            ThreadPool.SetMinThreads(32, 32);
            _controller = new Controller.StandIn(new Controller.ControllerState(_dir));
        }

        public void Dispose()
        {
            _controller.Stop();
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        private sealed class Pipeline : IDisposable
        {
            public readonly KpModel Model = new KpModel();
            public readonly CommandManager Manager;
            public readonly IObjectBase Agent;

            public Pipeline(int ftpPort, int telnetPort)
            {
                var settings = new ConfigurationProject { AppConfig_Protocol_FTP_PortNumber = ftpPort, AppConfig_Protocol_Telnet_PortNumber = telnetPort, AppConfig_Protocol_TCP_Timeout_MS = 3000 };
                SimpleIoc.Default.Register(() => settings);
                SimpleIoc.Default.Register<ICommandManager>(() => new CommandManager(SimpleIoc.Default.GetInstance<IAddressSpace>(), Model.Workspace));
                Manager = (CommandManager)ServiceLocator.Current.GetInstance<ICommandManager>();
                // the executors, registered as ViewModelLocator registers them before the view models
                typeof(Melnoro.ViewModel.ViewModelLocator).GetMethod("RegisterCommandExecutors", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                var agent = Model.AddMp04().Agent;
                agent.Host = "127.0.0.1";
                Agent = agent.Object;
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
                var send = p.Run(CommandFactory.CreateSendFileCommand(p.Space, p.Agent, "/etc/cfg/link.ini", content));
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
    }
}
