using System.Linq;
using System.Text;
using Melnoro.Channel.Direct.IEC.Consts;
using OPCBase;
using System;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

namespace Melnoro.Channel.Direct.IEC
{
    /// <summary>
    /// состояние операции.
    /// </summary>
    public enum OperationState
    {
        /// <summary>
        /// The operation in work
        /// </summary>
        InWork = 0,
        /// <summary>
        /// The operation canceled
        /// </summary>
        Canceled = 1,
        /// <summary>
        /// The operation completes successfully
        /// </summary>
        Completed = 2,
        /// <summary>
        /// The operation caused an error to occur.
        /// </summary>
        Error = 3
    }

}
