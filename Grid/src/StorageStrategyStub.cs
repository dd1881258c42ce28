/*
 * Storage strategy that persists nothing: it only hands out ids, numbering objects, properties and
 * links from three separate counters that start at 1, and marks each pushed link installed at
 * DateTime.MinValue, while every change and removal push does nothing.
 */
using System;
using System.Threading;

namespace Grid
{
    public class StorageStrategyStub : IAddressSpaceStorageStrategy<IObjectBase, IPropertyBase, ILinkBase>
    {
        private int _objectId;
        private int _propertyId;
        private int _linkId;


        /// <summary>
        /// The object takes the next object id, then each property it holds at this moment takes
        /// the next property id; the object and its properties must implement the internals
        /// interfaces, since the as-casts otherwise give null.
        /// </summary>
        public void PushAddObject(IObjectBase @object)
        {
            (@object as IObjectInternals).SetId(Interlocked.Increment(ref _objectId));
            foreach (var property in @object.Properties)
                (property as IPropertyInternals).SetId(Interlocked.Increment(ref _propertyId));
        }

        /// <summary>
        /// Links use their own counter, so the first object, the first property and the first link
        /// all receive id 1.
        /// </summary>
        public void PushLinkObject(ILinkBase link)
        {
            (link as ILinkInternals).SetId(Interlocked.Increment(ref _linkId));
            (link as ILinkInternals).SetTimeInstall(DateTime.MinValue);
        }

        public void PushPropertyChanges(IPropertyBase property, object newValue, DateTime newTimestamp, Grid.Quality newQuality)
        {   
        }

        public void PushObjectChanges(IObjectBase @object, string newName)
        {
        }

        public void PushLinkChanges(ILinkBase link, double newK)
        {
        }
        public void PushLinkInstallChanges(ILinkBase link, DateTime newTimeInstall)
        {
        }
        public void PushLinkUninstallChanges(ILinkBase link, DateTime? newTimeUninstall)
        {
        }

        public void PushRemoveObject(IObjectBase @object)
        {
        }

        public void PushRemoveLink(ILinkBase link)
        {
        }

        public void PushRemoveLink2(ILinkBase link, DateTime deleteTime)
        {
        }
    }
}
