/*
 * Exposes a single CancellationToken for consumers to observe or pass on.
 */
using System.Threading;

namespace Melnoro.IecLibrary
{
    public interface ITokenSource
    {
        CancellationToken Token { get; }
    }
}
