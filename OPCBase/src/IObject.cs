using System;
using System.Collections;
using System.Collections.Generic;

namespace OPCBase
{
    public interface IObject
    {
        int ID { get; }
        int RealID { get; }
        /// <summary>
        /// Number is a short, while AddObject and GetFreeObjectNumber use int. Values outside the
        /// Int16 range cannot be held here.
        /// </summary>
        short Number { get; set; }
        string Name { get; set; }
        string FullName { get; }
        string Description { get; set; }
        byte[] Data { get; set; }
        
        bool Updated { get; set; }

        IList<IProperty> Properties { get; }

        IObjectDefinition Definition { get; }

        IObject Parent { get; }
        IList<IObject> Children { get; }

        //Нужен для хранения экземпляров классов, которые создаются в АСУТП под объектом.
        //если объект не имел родителя и не состоял в кол-ве состоящем из других объектов, то это свойство является null
        object SandboxObject { get; set; }

        object Tag { get; set; }

        void Clear();

        void AddChild(IObject child);
        void AddProperty(IProperty property);

        IProperty PropertyByID(int PropID);
        // сравнивает полное имя себя и son - если их совпадение, то son - дочерний для этого объекта 
        bool IsChildFor(IObject obj);  
        
        /// <summary>
        /// Receives the save callbacks declared by IAddressSpaceInternals.
        /// </summary>
        void SetInternals(IAddressSpaceInternals internals);

        event EventHandler<ObjectNameChangedArg> NameChanged;
        event EventHandler<ObjectDescriptionChangedArg> DescriptionChanged;
    }
}
