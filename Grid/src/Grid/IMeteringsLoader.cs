/*
 * Single-method contract that returns the meterings a request asks for, synchronously.
 */
namespace Grid
{
    using System.Collections.Generic;

    public interface IMeteringsLoader
    { 
        IEnumerable<Metering2> GetMeterings(MeteringRequestParams2 request);
    }
}
