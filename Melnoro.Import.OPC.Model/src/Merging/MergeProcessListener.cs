/*
 * Collects the error messages of a MergePlanProcessor run and ignores state and progress updates;
 * BackgroundMerge reads ErrorMessages after ApplyPlan returns false.
 */
using System;
using System.Collections.Generic;

namespace Melnoro.Import.OPC.Model.Merging
{
    internal class MergeProcessListener : MergePlanProcessor.IListener
    {
        private readonly List<string> _errorMessages;

        public MergeProcessListener()
        {
            _errorMessages = new List<string>();
        }

        #region Implementation of IListener

        public void OnStateChanged(string state)
        {
        }

        public void OnProgressChanged(int objectsProcessed, int objectsCount)
        {
        }

        /// <summary>
        /// Only the message is kept, in arrival order; the exception is dropped.
        /// </summary>
        public void OnError(string message, Exception e)
        {
            _errorMessages.Add(message);
        }

        #endregion

        public IEnumerable<string> ErrorMessages
        {
            get
            {
                return _errorMessages;
            }
        }
    }
}
