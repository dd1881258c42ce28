/*
 * A plain mutable struct that pairs a username and password with an access level, and the debugger
 * shows all three.
 */
using System.Diagnostics;

namespace Melnoro.CfgFiles.Common.Lorap
{
    [DebuggerDisplay("{Username} - {Password}, уровень {Level}")]
    public struct Account
    {
        public string Username;
        public string Password;
        public AccessLevel Level;
    }
}
