/*
 * Reads a batch of controller parameters, by numeric address or by path, and returns their values
 * decoded from bytes. Each constructor builds one read command per input. Run hands them all to a
 * CommandQueue sub-service that does not stop on failure, so every read is tried. Failure states
 * are collected as distinct messages while commands run. On completion each command's Data bytes
 * are converted to an object and stored by address or by path. Only the dictionary for the
 * constructor used is created; the other stays null.
 */
using Grid;
using Grid.Commands;

using CommonServiceLocator;

using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Services.Commands;

using System;
using System.Collections.Generic;
using System.Linq;
using IKPBasisObjectExt = Melnoro.IKPBasis.CommonExtensions.ObjectExtensions;
namespace Melnoro.Model.Services.ConfigurationController
{
    public class ParametersReader : ControllerServiceBase
    {
        // fields
        private IObjectCommand[] _commands;
        /// <summary>
        /// Created on the first error only, so ErrMsgs is null when no command failed.
        /// </summary>
        private List<string> _errMsg;
        /// <summary>
        /// stagesCount goes to the base as given; it is not derived from the number of addresses.
        /// </summary>
        public ParametersReader(uint[] parametersAddresses, AgentController controllerAgent, IServiceLocator services, int stagesCount, KP_HotReserveType reserveType): base(controllerAgent, services, stagesCount, reserveType, ProgressType.SubService)
        {
            ReadResult = new Dictionary<uint, object>(parametersAddresses.Length);
            _commands = new IObjectCommand[parametersAddresses.Length];
            for (int i = 0; i < parametersAddresses.Length; i++)
            {
                _commands[i] = CommandFactory.CreateReadParameterCommand(AddressSpace, Agent.Physical.Object, parametersAddresses[i]);
            }
        }

        public ParametersReader(string[] parameterPath, AgentController controllerAgent, IServiceLocator services, int stagesCount, KP_HotReserveType reserveType) : base(controllerAgent, services, stagesCount, reserveType, ProgressType.SubService)
        {
            ReadResultStr = new Dictionary<string, object>(parameterPath.Length);
            _commands = new IObjectCommand[parameterPath.Length];
            for (int i = 0; i < parameterPath.Length; i++)
            {
                _commands[i] = CommandFactory.CreateReadParameterCommand(AddressSpace, Agent.Physical.Object, parameterPath[i]);
            }
        }
        #region ControllerServiceBase Members
        public override void Run()
        {
            base.Run();
            // false keeps the queue running past failed reads.
            CommandQueue commands = new CommandQueue(Agent, HotReserveType, Services, _commands.ToArray(), false);
            foreach (IObjectCommand command in _commands)
            {
                // Subscribed before the queue runs and removed again in OnComplete after the data
                // is read.
                command.StateChanged += Command_StateChanged;
            }
            RunSubservice(commands, OnComplete);
        }
		#endregion


		/// <summary>
		/// Прочитанное значение
		/// </summary>
		public Dictionary<uint, object> ReadResult { get; private set; }
        public Dictionary<string, object> ReadResultStr { get; private set; }

        public IEnumerable<string> ErrMsgs
        {
            get { return _errMsg; }
        }
        private void Command_StateChanged(object sender, ObjectCommandStateChangedEventArgs e)
        {
            if (e.Command.Result == CommandResult.Failed)
            {
                AddErrorMsg(e.Command.State);
            }
        }

        private void AddErrorMsg(string state)
        {
            string errorMsg = state;
            if (string.IsNullOrWhiteSpace(errorMsg))
                return;
            if (_errMsg == null)
                _errMsg = new List<string>();
            // Repeated messages are skipped, keeping the order in which they first appeared.
            if (_errMsg.Any((err) => err == errorMsg))
                return;
            _errMsg.Add(errorMsg);
        }

        /// <summary>
        /// An empty Path selects the address branch and a non-empty one the path branch. Address 0
        /// is never stored. Dictionary.Add throws if the same address or path appears twice.
        /// </summary>
        private void handleData(Grid.Commands.IObjectCommand command)
        {
            string path = command.CommandData.Get(PropertyType.Path, string.Empty);
            if (string.IsNullOrWhiteSpace(path))
            {
                uint addres = (uint)command.CommandData.Get(PropertyType.MelnoroAddr, 0);

                if (addres != 0)
                {
                    byte[] arr = command.CommandData.Get(PropertyType.Data, new byte[0]);
                    ReadResult.Add(addres, IKPBasisObjectExt.ToObject(arr));
                }
            }
            else
            {
                byte[] arr = command.CommandData.Get(PropertyType.Data, new byte[0]);
                ReadResultStr.Add(path, IKPBasisObjectExt.ToObject(arr));
            }
        }

        private void OnComplete(object sender, EventArgs args)
        {
            // Every command is handled, failed ones included, and completion is always reported as
            // success; failures show only in ErrMsgs.
            foreach (IObjectCommand command in _commands)
            {
                handleData(command);
            }
            foreach (var com in _commands)
            {
                com.StateChanged -= Command_StateChanged;
            }
            NotifyComplete(true);
        }

    }
}
