/*
 * Event data for an executor's Completed event; handlers use the executor it carries to find its
 * command and remove it.
 */
using System;

namespace Melnoro.Model.Services.Commands.Executor
{
    public class ExecutorCompletedArgs : EventArgs
    {
        #region Constructors
        public ExecutorCompletedArgs(IExecutor executor)
        {
            Executor = executor;
        }
        #endregion

        #region Properties
        public IExecutor Executor { get; private set; }
        #endregion
    }
}
