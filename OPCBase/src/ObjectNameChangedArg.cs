using System;

namespace OPCBase
{
    /// <summary>
    /// The old name is captured when the change is raised. The new name is read live.
    /// </summary>
    public class ObjectNameChangedArg : EventArgs
    {
        public ObjectNameChangedArg(IObject obj, string oldName)
        {
            Object = obj;
            OldName = oldName;
        }

        public IObject Object { get; private set; }

        public string OldName { get; private set; }

        public string NewName
        {
            get { return Object.Name; }
        }
    }
}
