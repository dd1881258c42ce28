/*
 * Keeps a problem count on each model object that rolls up along links, so an object's count
 * includes the counts of the objects it links to. Adding or removing a link adds or subtracts the
 * target's count on the source. Every increment or decrement then walks incoming links, so each
 * object linking to a changed one changes by the same amount. All updates take the address space's
 * write lock first, then the object's own lock.
 */
using System;
using Grid;
using Thread.Utils;


namespace Melnoro.Model.KP
{
    

    public class MelnoroObject : Grid.Object
    {
        /*************** Private vars *********************/

        private bool _haveProblems;
        /// <summary>
        /// Aggregated count. HaveProblems follows it only when the count crosses zero.
        /// </summary>
        private int _problemsCount;
        /// <summary>
        /// The address-space lock the factory passes to every object it creates for that space. It
        /// serializes count propagation across objects.
        /// </summary>
        private readonly ISynchronizable _spaceGuard;

        /*************** Initialization *******************/

        public MelnoroObject(ISyncFactory syncFactory, int id, int handle, IObjectDefinition definition, Source source, ISynchronizable addressSpaceGuard)
            :base(syncFactory, id, handle, definition, source)
        {
            _spaceGuard = addressSpaceGuard;
        }

        /*************** Public methods *******************/

        public override ILinkBase AddLink(ILinkBase link, Source source)
        {
            var result = base.AddLink(link, source);
            using(new WriteSync(_spaceGuard))
            using(new WriteSync(this))
            {
                var toObj = (MelnoroObject)link.To;
                using (new WriteSync(toObj))
                {
                    // The target's count is added one step at a time. A target with 3 problems
                    // gives this object 3 increments, and each one propagates upward through this
                    // object's incoming links.
                    for (int z = 0; z < toObj.ProblemsCount; z++)
                        IncProblemsCount();
                }
            }
            return result;
        }

        public override void RemoveLink(ILinkBase link)
        {
            base.RemoveLink(link);
            using(new WriteSync(_spaceGuard))
            using(new WriteSync(this))
            {
                var toObj = (MelnoroObject) link.To;
                using (new WriteSync(toObj))
                {
                    // Mirrors AddLink. Decrements stop at zero, so a source already at zero is
                    // left unchanged.
                    for (int z = 0; z < toObj.ProblemsCount; z++)
                        DecProblemsCount();
                }
            }
        }

        public void IncProblemsCount()
        {
            using(new WriteSync(_spaceGuard))
            {
                using (new WriteSync(this))
                {
                    ProblemsCount++;
                    foreach (ILinkBase item in IncomingLinks)
                        ((MelnoroObject)item.From).IncProblemsCount();
                }
            }
            // Notifications are sent after the locks are released.
            ChangeNotify("ProblemsCount");
            ChangeNotify("HaveProblems");
        }

        public void DecProblemsCount()
        {
            using(new WriteSync(_spaceGuard))
            {
                using (new WriteSync(this))
                {
                    // At zero the method returns before propagating or notifying, so counts never
                    // go negative.
                    if (ProblemsCount == 0)
                        return;

                    ProblemsCount--;
                    foreach (ILinkBase item in IncomingLinks)
                        ((MelnoroObject)item.From).DecProblemsCount(); 
                }
            }
            ChangeNotify("ProblemsCount");
            ChangeNotify("HaveProblems");
        }

        public int ProblemsCount
        {
            get { return _problemsCount; }
            private set
            {
                if(_problemsCount == value)
                    return;


                int oldval = _problemsCount;
                _problemsCount = value;
                // Rising from 0 sets HaveProblems and falling to 0 clears it; other changes leave
                // it as it is.
                if(oldval == 0)
                {
                    HaveProblems = true;
                    return;
                }

                if(_problemsCount == 0)
                {
                    HaveProblems = false;
                }

            }
        }

        public bool HaveProblems
        {
            get { return _haveProblems; }
            private set
            {
                if(_haveProblems == value)
                    return;

                _haveProblems = value;
            }
        }
    }




    public class MelnoroObjectFactory : IObjectFactory
    {
        private readonly ISyncFactory _syncFactory;
               

        public MelnoroObjectFactory()
        {
            _syncFactory = new SlimSyncFactory();
        }

        public IObjectBase CreateInstance(IAddressSpace addressSpace, IObjectDefinition definition, Source source)
        {
            return new MelnoroObject(_syncFactory, ObjectIdGenerator.GetId(), ObjectIdGenerator.GetHandle(), definition, source, (ISynchronizable)addressSpace);
        }
    }
}
