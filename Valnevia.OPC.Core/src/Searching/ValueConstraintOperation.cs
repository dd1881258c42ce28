/*
 * Enumerates the value comparison operations used in searching, each with a Russian display text
 * in its Description attribute.
 */
using System.ComponentModel;

namespace Valnevia.OPC.Core.Searching
{
    public enum ValueConstraintOperation { [Description("Без ограничений")]NoOperation, [Description("Содержит")]Contains, [Description("Не содержит")]NotContains, [Description("Строго равно")]Equals, [Description("Не равно")]NotEquals, [Description("Больше чем")]MoreThan, [Description("Меньше чем")]LessThan}
}
