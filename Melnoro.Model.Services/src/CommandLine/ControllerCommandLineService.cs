/*
 * Runs a batch of command lines on one controller as a single subservice and collects one result
 * per line. Run turns every string into a command and hands the whole array to a CommandQueue that
 * runs as a subservice. When the queue finishes, OnComplete converts each command, in input order,
 * into a CommandLineResult and then reports completion. Results is filled only in OnComplete, so
 * it is empty until the completion notification.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;
using Grid.Commands;
using CommonServiceLocator;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Services.Commands;

namespace Melnoro.Model.Services.CommandLine
{
    /// <summary>
    /// Immutable record of one line: the text sent, its captured standard output and whether it
    /// succeeded.
    /// </summary>
    public class CommandLineResult
    {
        public CommandLineResult(string comandLine, string resultCommand, bool success)
        {
            ComandLine = comandLine;
            ResultCommand = resultCommand;
            Success = success;
        }

        public string ComandLine { get; }
        public string ResultCommand { get; }
        public bool Success { get; }
    }

    public class ControllerCommandLineService : ControllerServiceBase
    {
        private readonly List<CommandLineResult> _results;
        private readonly IEnumerable<string> _commandLines;
        private IObjectCommand[] _commands;

        public ControllerCommandLineService(AgentController controllerAgent, IEnumerable<string> commandLines, IServiceLocator services, KP_HotReserveType hotReserveType)
            : base(controllerAgent, services, 1, hotReserveType)
        {
            _commandLines = commandLines;
            // Capacity is one result per input line; the sequence is enumerated here and again in
            // Run.
            _results = new List<CommandLineResult>(commandLines.Count());
        }

        public override void Run()
        {
            // Kept in a field because OnComplete reads the same command objects after the queue
            // has run them.
            _commands = _commandLines.Select(cmd => CommandFactory.CreateCommandLineCommand(AddressSpace, Agent.Object, true, false, cmd)).ToArray();
            var queue = new CommandQueue(Agent, HotReserveType, Services, _commands, true);
            RunSubservice(queue, OnComplete, false);
        }

        private void OnComplete(object sender, System.EventArgs e)
        {
            foreach (var cmd in _commands)
                OnCommandLineComplete(cmd);
            // The overall outcome is the queue's own Succeded flag, not a combination of the
            // per-line Success values.
            NotifyComplete(((ControllerServiceBase)sender).Succeded);
        }

        public IEnumerable<CommandLineResult> Results
        {
            get { return _results; }
        }


        private void OnCommandLineComplete(IObjectCommand cmd)
        {
            // A missing property yields an empty string rather than null.
            var comandLine = cmd.CommandData.Get(PropertyType.CommandLine, string.Empty);
            var resultCommand = cmd.ResultData.Get(PropertyType.CMD_STR_STDOUT, string.Empty);
            _results.Add( new CommandLineResult(comandLine, resultCommand, cmd.Result == CommandResult.Successed));
        }
    }
}
