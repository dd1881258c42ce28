/*
 * Creates Property instances with process-wide numbering: ids count down from -1 and handles count
 * up from 1, while every property made by one factory shares that factory's single sync object.
 */
using System;
using Thread.Utils;

namespace Grid
{
    public static class PropertyIdGenerator
    {
        private static int _id;
        private static int _handle;

        /// <summary>
        /// Interlocked.Decrement returns the new value, so calls yield -1, -2, -3 and so on, with
        /// no two threads getting the same id.
        /// </summary>
        public static int GetId()
        {
            return System.Threading.Interlocked.Decrement(ref _id);
        }

        public static int GetHandle()
        {
            return System.Threading.Interlocked.Increment(ref _handle);
        }

    }

    public class PropertyFactory : IPropertyFactory
    {
        private readonly ISynchronizable _sync = new SlimSync();

        public IPropertyBase CreateInstance(IPropertyDefinition definition,Source source)
        {
            var result = new Property(_sync, PropertyIdGenerator.GetId(), PropertyIdGenerator.GetHandle(), definition,source);
            // UID properties get a fresh GUID string through SetOnlyValue, which keeps the
            // creation timestamp and Initial quality.
            if (definition.Type == PropertyType.UID)
                result.SetOnlyValue(Guid.NewGuid().ToString());
            return result;
        }
    }
}
