using System;

namespace Grid
{
    /// <summary>
    /// Base for object change events; Save tells handlers whether the change should be persisted.
    /// </summary>
    public abstract class ObjectEventArg:EventArgs
    {
        /// <summary>
        /// Объект, у которого произошло изменение.
        /// </summary>
        public IObject Object { get; protected set; }
        /// <summary>
        /// Необходимо ли сохранить изменение.
        /// </summary>
        public bool Save { get; protected set; }
        protected ObjectEventArg() { }
    }


    /// <summary>
    /// Аргументы для события удаления.
    /// </summary>
    public class BeforeDeleteArg : ObjectEventArg
    {
        public BeforeDeleteArg(IObject @object)
        {
            Object = @object;
            // A pending delete is never marked for saving.
            Save = false;
        }
    }


    public class ObjectNameChangedArg:ObjectEventArg
    {
        /// <summary>
        /// Старое имя объекта.
        /// </summary>
        public string OldName { get; private set; }
        /// <summary>
        /// Новое имя объекта.
        /// </summary>
        public string NewName { get { return Object.Name; } }

        /// <summary>
        /// Defaults to not saving, unlike ObjectChangedArg, which defaults to saving.
        /// </summary>
        public ObjectNameChangedArg(IObject obj, string oldName, bool save=false)
        {
            Object = obj;
            OldName = oldName;
            Save = save;
        }
    }

    public class ObjectDescriptionChangedArg : ObjectEventArg
    {
        /// <summary>
        /// Старое описание объекта.
        /// </summary>
        public string OldDescription { get; private set; }
        /// <summary>
        /// Новое описание объекта.
        /// </summary>
        public string NewDescription { get { return Object.Description; } }

        public ObjectDescriptionChangedArg(IObject obj, string oldDescription, bool save=false)
        {
            Object = obj;
            OldDescription = oldDescription;
            Save = save;
        }
    }

    public class ObjectChangedArg:ObjectEventArg
    {
        /// <summary>
        /// Старое имя объекта.
        /// </summary>
        public string OldName { get; private set; }
        /// <summary>
        /// Новое имя объекта.
        /// </summary>
        public string NewName { get { return Object.Name; } }

        /// <summary>
        /// Старое описание объекта.
        /// </summary>
        public string OldDescription { get; private set; }
        /// <summary>
        /// Новое описание объекта.
        /// </summary>
        public string NewDescription { get { return Object.Description; } }

        /// <summary>
        /// Combined name and description change; defaults to save=true, unlike the single-field
        /// variants.
        /// </summary>
        public ObjectChangedArg(IObject obj, string oldName, string oldDescription, bool save=true)
        {
            Object = obj;
            OldName = oldName;
            OldDescription = oldDescription;
            Save = save;
        }
    }

    /// <summary>
    /// Аргументы для события изменения идентификатора.
    /// </summary>
    public class ObjectIDChangedArg : ObjectEventArg
    {
	    public int OldID { get; private set; }

	    /// <summary>
	    /// Save is never set here and so stays false.
	    /// </summary>
	    public ObjectIDChangedArg(IObject @object, int oldId)
	    {
		    Object = @object;
            OldID = oldId;
	    }
    }

    /// <summary>
    /// Unlike the object events, both names are captured when constructed, so NewName does not
    /// follow later renames.
    /// </summary>
    public class NameChangedEventArgs : EventArgs
    {
        public NameChangedEventArgs(IObjectBase @object, string newName, string oldName)
        {
            Object = @object;
            NewName = newName;
            OldName = oldName;
        }

        public IObjectBase Object { get; private set; }

        public string NewName { get; private set; }

        public string OldName { get; private set; }
    }
}
