/*
 * Extends the OPCBase property definition contract with a read-only long identifier.
 */
namespace Valnevia.OPC.Core
{
    public interface IPluginPropertyDefinition : OPCBase.IPropertyDefinition
    {
        long ID {get;}
    }
}
