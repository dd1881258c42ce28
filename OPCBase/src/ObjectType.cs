using System.Runtime.Serialization;

namespace OPCBase
{
    /// <summary>
    /// Data contract enum, serialized by member name, so renaming a member changes the exchanged
    /// data.
    /// </summary>
    [DataContract]
    public enum ObjectType
    {
        [EnumMember]
        Root = -1,
        [EnumMember]
        Channel = 0,
        [EnumMember]
        KP = 1,
        [EnumMember]
        Module = 2,
        [EnumMember]
        Object = 3,
        [EnumMember]
        TimeTask = 4,
        [EnumMember]
        Input = 5,
        [EnumMember]
        Link = 6,

		/// <summary>
		/// Members the code uses that the list lacked. Their codes start at 7, clear of the codes above,
		/// and are the ids the shipped dictionary (dictionary/MelnoroDic.sql) gives them.
		/// </summary>
		Device = 7,
		GO = 12,
		Hardware = 13,
		IObject = 14,
		IU = 15,
		otDts = 16,
		OTYPE_CFG_GROUP = 17,
		REFERENCE = 18,
		SETTING_ITEM = 19,
		Stuff = 20,
		TASK_CP2_INPUT = 21,
		TASK_CP2_SUBBLOCK = 22,
		TMIU = 23,
		Группа = 24,
		Тег = 25,
    }
}
