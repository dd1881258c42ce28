namespace Melnoro.ViewModel.DialogViewModels
{
	/// <summary>
	/// Result codes numbered from 0 in declaration order, except the final one, which is fixed at
	/// 30, so the values between the last sequential code and 30 go unused.
	/// </summary>
	public enum ERR_Result
	{
		eres_Good,
		eres_FailPortPC,
		eres_Plomb_block,
		eres_Password_Incorrect,
		eres_SoftVer_Low,
		eres_NoLink,
		eres_Cmd_No_support,
		eres_No_support_SetTime,
		eres_Stop_IED,
		eres_FailEchange,
		eres_Object_Disable,
		eres_InternalErrorIED,
		eres_NoRunCommand,
		eres_NoOpen_Session,
		eres_NoReadTime,
		eres_NoReadTZ,
		eres_NoWriteTime,
		eres_NoWriteTZ,
		eres_Second_NoAllow,
		eres_NoWriteSeason,
		eres_NoSupportMode = 30,
	};
}
