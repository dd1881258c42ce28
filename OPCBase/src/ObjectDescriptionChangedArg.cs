using System;

namespace OPCBase
{
    /// <summary>
    /// The old description is captured when the change is raised. The new one is read live.
    /// </summary>
    public class ObjectDescriptionChangedArg : EventArgs
    {
        public ObjectDescriptionChangedArg(IObject obj, string oldDescription)
        {
            Object = obj;
            OldDescription = oldDescription;
        }

        public IObject Object { get; private set; }

        public string OldDescription { get; private set; }

        public string NewDescription
        {
            get { return Object.Description; }
        }
    }
}
