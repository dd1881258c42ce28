/*
 * Defines a duplex statistics contract, which requires a session. A monitoring client lists
 * service clients, subscribes with a client Guid, and requests summary, performance, callback,
 * write and group data for that client. Every query except GetCallbacksSummaryServerSide has a
 * twin On… operation on IStatisticsCallback with the same result type and the same arguments,
 * minus the Guid. Disconnect ends the session.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Valnevia.OPC.Core.Service.Statistics
{
    /// <summary>
    /// Only values marked EnumMember are serialized, so any new status value needs the attribute
    /// too.
    /// </summary>
    [DataContract]
    public enum ClientStatus
    {
        [EnumMember]
        Online,

        [EnumMember]
        Offline,
    }

    [ServiceContract(
        CallbackContract = typeof(IStatisticsCallback), 
        SessionMode = SessionMode.Required)]
	public interface IStatistics
	{
        [OperationContract]
        ServiceClientInfo[] GetClients();

        /// <summary>
        /// Takes a client Guid, unlike the parameterless Subscribe of the other contracts.
        /// </summary>
        [OperationContract]
		void Subscribe(Guid clientId);

		[OperationContract(IsTerminating = true)]
		void Disconnect();

		[OperationContract]
		void KeepAlive();

		[OperationContract]
		Summary GetSummary(Guid clientId);

		[OperationContract]
		PerformanceData GetPerformanceData(Guid clientId);

		[OperationContract]
        CallbacksSummary GetCallbacksSummary(Guid clientId);

		[OperationContract]
		WritesSummary GetWritesSummary(Guid clientId);

		[OperationContract]
        GroupSummary[] GetGroupsSummary(Guid clientId, params int[] groupsIds);

		[OperationContract]
        GroupDetails GetGroupDetails(Guid clientId, int groupId);

		/// <summary>
		/// The 0L default is not carried in WCF metadata; proxies generated from it must pass
		/// callbackNumber explicitly.
		/// </summary>
		[OperationContract]
        GroupValues GetGroupValues(Guid clientId, int groupId, long callbackNumber = 0L);

        [OperationContract]
        bool FilterGroup(Guid clientId, int groupId, string filter);

        [OperationContract]
		GroupCallback GetLastCallback(Guid clientId, long processedCallbackNumber = 0L);

		/// <summary>
		/// Has no On… twin in IStatisticsCallback, unlike GetCallbacksSummary.
		/// </summary>
		[OperationContract]
        CallbacksSummary GetCallbacksSummaryServerSide(Guid clientId);
	}

    /// <summary>
    /// Every operation here returns a value and none is marked IsOneWay, so each callback blocks
    /// the service's call until the client replies.
    /// </summary>
    public interface IStatisticsCallback
	{
        [OperationContract]
        Summary OnGetSummary();

        [OperationContract]
		PerformanceData OnGetPerformanceData();

        [OperationContract]
        CallbacksSummary OnGetCallbacksSummary();

        [OperationContract]
		WritesSummary OnGetWritesSummary();

        [OperationContract]
        GroupSummary[] OnGetGroupsSummary(params int[] groupsIds);

        [OperationContract]
        GroupDetails OnGetGroupDetails(int groupId);

        [OperationContract]
        GroupValues OnGetGroupValues(int groupId, long callbackNumber = 0L);

        [OperationContract]
        bool OnFilterGroup(int groupId, string filter);

        [OperationContract]
		GroupCallback OnGetLastCallback(long processedCallbackNumber = 0L);
	}
}
