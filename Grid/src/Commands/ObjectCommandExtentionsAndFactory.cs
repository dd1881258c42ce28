/*
 * Provides helpers for commands that run against objects. The extension methods change a command's
 * id, result, state, period, progress or completion only through IObjectCommandInternals. A
 * command that does not implement that interface is left untouched, and no error is raised.
 * IsPeriodic and IsCompleted read only the public Period and Result. The factory builds a command
 * from the address space's command data and an optional result object, then converts interval
 * types to query codes.
 */
using System;
using System.Linq;
using Grid.Measures;
namespace Grid.Commands
{
    public static class ObjectCommandExtentions
    {
        /// <summary>
        /// Each setter below follows one pattern: it casts to IObjectCommandInternals and forwards
        /// the call. If the cast fails, the call is silently ignored.
        /// </summary>
        public static void SetId(this IObjectCommand command, int id)
        {
            if (command is IObjectCommandInternals c)
            {
                c.SetId(id);
            }
        }

        public static void SetResult(this IObjectCommand command, CommandResult result)
        {
            if (command is IObjectCommandInternals c)
            {
                c.SetResult(result);
            }
        }

        public static void SetState(this IObjectCommand command, string state)
        {
            if (command is IObjectCommandInternals c)
            {
                c.SetState(state);
            }
        }

        public static void SetState(this IObjectCommand command, CommandResult result, string state = null, double? progress = null)
        {
            if (command is IObjectCommandInternals c)
            {
                // A null state is passed on as an empty string, and a null progress keeps the
                // command's current Progress. For example, SetState(cmd, r) with Progress 0.5
                // forwards (r, "", 0.5).
                c.SetState(result, state ?? string.Empty, progress ?? command.Progress);
            }
        }

        public static void Complete(this IObjectCommand command)
        {
            if (command is IObjectCommandInternals c)
            {
                c.Complete();
            }
        }

        public static void SetPeriod(this IObjectCommand command, int period)
        {
            if (command is IObjectCommandInternals c)
            {
                c.SetPeriod(period);
            }
        }

        public static void SetProgress(this IObjectCommand command, double progress)
        {
            if (command is IObjectCommandInternals c)
            {
                c.SetProgress(progress);
            }
        }

        /// <summary>
        /// A command is periodic only when Period is strictly positive, so a period of 0 or a
        /// negative period means a one-shot command.
        /// </summary>
        public static bool IsPeriodic(this IObjectCommand command)
        {
            return command.Period > 0;
        }

        /// <summary>
        /// A periodic command counts as completed once it is no longer Processing, even while it is
        /// Queued again. A one-shot command must be neither Processing nor Queued.
        /// </summary>
        public static bool IsCompleted(this IObjectCommand command)
        {
            if (command.IsPeriodic())
            {
                return command.Result != CommandResult.Processing;
            }
            else
            {
                return command.Result != CommandResult.Processing && command.Result != CommandResult.Queued;
            }
        }
    }

    public static class ObjectCommandFactory
    {
        /// <summary>
        /// Asks the address space for the command's data, then looks through the data definition's
        /// relations for a result object definition. When one is found, it creates a result
        /// instance to go with the command.
        /// </summary>
        public static IObjectCommand Create(IAddressSpace addressSpace, IObjectBase @object, CommandType type)
        {
            var data = addressSpace.CreateCommandDataInstance(type);

            IObjectDefinition resultObjectDefinition = null;

            // Takes the first relation whose target is of type CommandResult and whose target ID
            // is not 700002. If none matches, the command has no result object.
            var relation = data.Definition.Relations.FirstOrDefault(r => (r.Object.Type == ObjectType.CommandResult) && (r.Object.ID != 700002));
            if (relation != null)
            {
                resultObjectDefinition = relation.Object;
            }

            IObjectBase result = null;
            if (resultObjectDefinition != null)
            {
                result = addressSpace.CreateObjectInstance(resultObjectDefinition);
            }

            // The result may be null. The last argument is passed as 0, and SetPeriod can change
            // it later.
            return new ObjectCommand(@object, data, result, 0);
        }

        /// <summary>
        /// Maps Day to 2, Month to 3 and Profile1 to 0. Any other interval throws
        /// ArgumentException, with a message that names the value and the argument.
        /// </summary>
        public static int ToQueryByIntervalType(this IntervalType interval)
        {
            switch (interval)
            {
                case IntervalType.Day:
                    return 2;
                case IntervalType.Month:
                    return 3;
                case IntervalType.Profile1:
                    return 0;
                default:
                    throw new ArgumentException($"Неподдерживаемое значение {interval} аргумента {nameof(interval)}");
            }
        }
    }
}
