using System;

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Null-safe chaining for model objects: the function or action runs only when the object is not null.
    /// </summary>
    public static class ExtensionsWith
    {
        /// <summary>
        /// Returns the function's result for the object, or null when the object is null.
        /// </summary>
        public static TResult With<TInput, TResult>(this TInput o, Func<TInput, TResult> evaluator)
            where TInput : class
            where TResult : class
        {
            return o == null ? null : evaluator(o);
        }

        /// <summary>
        /// Runs the action on the object when it is not null; returns the object.
        /// </summary>
        public static TInput With<TInput>(this TInput o, Action<TInput> action)
            where TInput : class
        {
            if (o != null)
                action(o);
            return o;
        }
    }
}
