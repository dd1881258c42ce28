/*
 * Declares an internal enum with two members, Single and WithParents, given the explicit values 0
 * and 1.
 */
using System;
using System.Data.Common;
using System.Runtime.CompilerServices;
using OPCBase;

namespace Grid
{
    enum ScanType
    {
        Single = 0,
        WithParents = 1
    }
}
