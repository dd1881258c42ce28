/*
 * Builds the list of addressing tables that can be chosen for a channel's controller: the default
 * tables for the channel type, then the controller's own non-default tables, keyed by identifier.
 * The set of default tables asked for depends on the controller: only an MP-type controller
 * running on Linux adds KPDefaultAddresing, otherwise an empty array is passed. The result is
 * given as an id-to-name dictionary or as OPC enum values. A missing server, a channel that is not
 * a ChannelPU, or a missing controller gives false or an empty collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OPCBase;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers.Addressing;

namespace Melnoro.Logic.KP.Channels.AddressingTables
{
    public static class ChannelsLogic
    {
        public static Boolean IsTableNameExistInDefaultTables(AgentServer Server, String TableName)
        {
            return IsTableNameExistInDefaultTables(Server.Channel, TableName);
        }

        public static Boolean IsTableNameExistInDefaultTables(ChannelKP channelKP, String TableName)
        {
            // The pattern match also binds the ChannelPU used below, so a channel of any other
            // kind counts as having no default tables.
            if (channelKP == null || !(channelKP is ChannelPU channel) || channel.Controller == null)
            {
                return false;
            }

            var controller = channel.Controller;

            var isMP = (controller.IsMPControllerType() && controller.OnLinux());
            var supportDefaultTables = new List<KP_AddresingTable>();

            if (isMP)
            {
                supportDefaultTables.Add(KP_AddresingTable.KPDefaultAddresing);
            }

            var defTables = AddresingTable.GetDefaultValuesBy(channel.TypeChannel, supportDefaultTables.ToArray());
            // Matching is by the table name text, compared with ordinal case-sensitive string
            // equality.
            return !defTables.IsNullOrEmpty()
                && defTables.Any(da => da.Value == TableName);
        }

        public static IDictionary<Int32, String> GetAddressingTypeValues(AgentServer Server)
        {
            var result = new Dictionary<Int32, String>();

            // The guard checks the server's controller, and that same controller is used for the
            // rest of the method.
            if (Server == null || !(Server.Channel is ChannelPU channel) || Server.Controller == null)
            {
                return result;
            }

            var controller = Server.Controller;

            var isMP = (controller.IsMPControllerType() && controller.OnLinux());
            var supportDefaultTables = new List<KP_AddresingTable>();

            if (isMP)
            {
                supportDefaultTables.Add(KP_AddresingTable.KPDefaultAddresing);
            }

            var defTables = AddresingTable.GetDefaultValuesBy(channel.TypeChannel, supportDefaultTables.ToArray());
            if (!defTables.IsNullOrEmpty())
            {
                foreach (var def in defTables)
                {
                    // Default keys are the enum values cast to int; because Dictionary.Add throws
                    // on a repeated key, a controller table whose Identifier equals one of these
                    // keys makes the later Add throw.
                    result.Add((int)def.Key, def.Value);
                }
            }

            if (Server.Controller.SupportAddressingTables()
                && !Server.Controller.Addressing.Tables.IsNullOrEmpty())
            {
                foreach (TableAddressing table in Server.Controller.Addressing.Tables.Where(t => !t.IsDefaultTable))
                {
                    // A controller table whose name equals a default table's name is listed under
                    // its FullName, so it does not show the same text as that default entry.
                    if (!defTables.IsNullOrEmpty()
                            && defTables.Any(da => da.Value == table.Name))
                    {
                        result.Add(table.Identifier, table.FullName);
                    }
                    else
                    {
                        result.Add(table.Identifier, table.Name);
                    }
                }
            }

            return result;
        }

        public static List<IEnumValue> GetAddressingTypeOPCValues(AgentServer Server)
        {
            var result = new List<IEnumValue>();
            if (Server == null || !(Server.Channel is ChannelPU channelKP))
            {
                return result;
            }
            // Delegates to the ChannelPU overload, which does its own null check of the
            // controller.
            return GetAddressingTypeOPCValues(channelKP);
        }

        public static List<IEnumValue> GetAddressingTypeOPCValues(ChannelPU channel)
        {
            var result = new List<IEnumValue>();
            if (channel == null || channel.Controller == null)
            {
                return result;
            }

            var controller = channel.Controller;

            var isMP = (controller.IsMPControllerType() && controller.OnLinux());
            var supportDefaultTables = new List<KP_AddresingTable>();

            if (isMP)
            {
                supportDefaultTables.Add(KP_AddresingTable.KPDefaultAddresing);
            }

            var defTables = AddresingTable.GetDefaultValuesBy(channel.TypeChannel, supportDefaultTables.ToArray());
            if (!defTables.IsNullOrEmpty())
            {
                foreach (var def in defTables)
                {
                    var value = (int)def.Key;
                    // The numeric key is passed as both of the first two arguments and again as
                    // its text, with an empty string last.
                    result.Add(new EnumValue(value, value, def.Value, value.ToString(), String.Empty));
                }
            }

            if (controller.SupportAddressingTables() 
                && !controller.Addressing.Tables.IsNullOrEmpty())
            {
                foreach (TableAddressing table in controller.Addressing.Tables.Where(t => !t.IsDefaultTable))
                {
                    // The loop keeps only tables with IsDefaultTable false, so the first condition
                    // is always true and every label here is FullName, whatever the name.
                    var value =
                        !table.IsDefaultTable
                        || !IsTableNameExistInDefaultTables(channel, table.Name) ? table.FullName : table.Name;
                    
                    result.Add(new EnumValue(table.Identifier, table.Identifier, value,
                        table.Identifier.ToString(), String.Empty));
                }
            }

            return result;
        }
    }
}
