/*
 * Lists the validity states a measured value can carry, each with a fixed number, and marks them
 * for both binary and data-contract serialization.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Grid.Measures
{
	[Serializable]
	[DataContract]
	public enum Validity
	{
		[Description("Достоверные данные")]
		[EnumMember()]
		Ok = 0,

		/// <summary>
		/// Numbers are set explicitly and out of declaration order, so moving a member keeps its
		/// value, while renaming changes its data-contract name.
		/// </summary>
		[Description("Неполные данные")]
		[EnumMember()]
		Partial = 8,

		[Description("Не все данные")]
		[EnumMember()]
		NotAllData = 9,

		[Description("Поврежденные данные")]
		[EnumMember()]
		Damaged = 3,

		[Description("Данные отсутствуют")]
		[EnumMember()]
		NoData = 2,

		[Description("Замещенные данные")]
		[EnumMember()]
		Substituted = 4,

        [Description("Значение по умолчанию")]
		[EnumMember()]
		Default = 10,
		/// <summary>
		/// States the metering code and reports use that the list lacked, from 11 on.
		/// </summary>
		[EnumMember()]
		Good = 11,
		/// <summary>
		/// Members from Good on carry no Description attribute.
		/// </summary>
		[EnumMember()]
		GoodEdit = 12,
		[EnumMember()]
		Normal = 13,
		[EnumMember()]
		Reliable = 14,
		[EnumMember()]
		Repair = 15,
		[EnumMember()]
		Error = 16,
		[EnumMember()]
		Emergency = 17,
		[EnumMember()]
		Unknown = 18,
		[EnumMember()]
		CloseOpen = 19
	}
}
