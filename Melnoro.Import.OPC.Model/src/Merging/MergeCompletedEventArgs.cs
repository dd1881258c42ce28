/*
 * Event payloads for a merge: the start event carries only the configuration. The completion event
 * adds the plan used, a success flag and the error messages collected, all fixed at construction.
 */
using System;
using System.Collections.Generic;
using Melnoro.Import.OPC.Model.Client;

namespace Melnoro.Import.OPC.Model.Merging
{
	public class MergeStartedEventArgs : EventArgs
	{
		public readonly NewConfigDescriptor Config;

		public MergeStartedEventArgs(NewConfigDescriptor config)
		{
			Config = config;
		}
	}

	public class MergeCompletedEventArgs : EventArgs
	{
		public readonly NewConfigDescriptor Config;
		public readonly MergePlan MergePlan;
		public readonly IEnumerable<string> ErrorMessages;
		public readonly bool Success;

		public MergeCompletedEventArgs(NewConfigDescriptor config, MergePlan mergePlan, bool success, IEnumerable<string> errorMessages)
		{
			Config = config;
			MergePlan = mergePlan;
			Success = success;
			ErrorMessages = errorMessages;
		}
	}
}
