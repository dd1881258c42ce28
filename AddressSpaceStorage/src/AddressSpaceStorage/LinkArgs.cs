using System;
using System.Runtime.Serialization;
using Grid;

namespace AddressSpaceStorage
{
    /// <summary>
    /// KnownType lets a LinkObjectBase-typed member, such as AddObjectArgs.LinkArgs, carry the
    /// derived link types through DataContract serialization.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(LinkObjectInfo))]
    [KnownType(typeof(LinkObjectFullInfo))]
    public class LinkObjectBase
    {
        [DataMember]
        public Relation Relation { get; set; }
        [DataMember]
        public double Coef { get; set; }
        [DataMember]
        public DateTime TimeInstall { get; set; }
    }

    [Serializable]
    [DataContract]
    [KnownType(typeof(LinkObjectFullInfo))]
    public class LinkObjectInfo : LinkObjectBase
    {
        [DataMember]
        public int LinkId { get; set; }
        [DataMember]
        public int ObjectId { get; set; }
        /// <summary>
        /// Null means the link has no uninstall time.
        /// </summary>
        [DataMember]
        public DateTime? TimeUninstall { get; set; }

        /// <summary>
        /// Id of the Object from which this link was retrieved from DB
        /// </summary>
        [DataMember]
        public int FromId { get; set; }
    }

    /// <summary>
    /// Adds no members; it exists as a separate type for the multi-object GetLinks and GetLinksTo
    /// results.
    /// </summary>
    [Serializable]
    [DataContract]
    public class LinkObjectFullInfo:LinkObjectInfo
    {
    }

    [Serializable]
    [DataContract]
    public class LinkObjectRemoveArgs
    {
        [DataMember]
        public int LinkId { get; set; }
        [DataMember]
        public DateTime TimeUninstall { get; set; }
    }

    [Serializable]
    [DataContract]
    public class LinkObjectUpdateArgs
    {
        [DataMember]
        public int LinkId { get; set; }                     // ID link
        /// <summary>
        /// Identifies which time period of the link is meant, as opposed to NewTimeInstall, which
        /// is the value to set.
        /// </summary>
        [DataMember]
        public DateTime? TimeInstall { get; set; }          // time period for
        [DataMember]
        public double? NewCoef { get; set; }                // Coef value, will be change if NewCoef is not NULL
        [DataMember]
        public DateTime? NewTimeInstall { get; set; }       // Time install value, will be change if NewTimeInstall is not NULL
        [DataMember]
        public DateTime? NewTimeUninstall { get; set; }     // Time uninstall value, will be change if NewTimeUninstall is not NULL
        /// <summary>
        /// Needed because a null NewTimeUninstall cannot tell "leave unchanged" apart from "set to
        /// none"; this flag makes the change explicit.
        /// </summary>
        [DataMember]
        public bool ChangeTimeUninstall { get; set; }       // flag for determine the need for changing TimeUninstall
    }

    [Serializable]
    [DataContract]
    public class LinkObjectAddArgs : LinkObjectBase
    {
        [DataMember]
        public int FromId { get; set; }
        [DataMember]
        public int ToId { get; set; }
        [DataMember]
        public int OutId { get; set; }                  // out

        /// <summary>
        /// Copies back TimeInstall too, so the storage can change the install time it was given.
        /// </summary>
        public void CopyOuts(LinkObjectAddArgs outLink)
        {
            OutId = outLink.OutId;
            TimeInstall = outLink.TimeInstall;
        }
    }

    [Serializable]
    [DataContract]
    public class PropertyChangedArgs : UpdatePropertyArgs
    {
        /// <summary>
        /// Tells whether Value was set, since a null Value alone cannot show that.
        /// </summary>
        [DataMember]
        public bool ValueFilled { get; set; }
    }
}
