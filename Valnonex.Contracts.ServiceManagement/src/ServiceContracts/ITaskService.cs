/*
 * Declares WCF operations to create a task, which returns a Guid, to update a task, and to close
 * with a CloseTicketInfo, which returns an array of Guids.
 */
using System;
using System.ServiceModel;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using DataContracts;

	[ServiceContract]
	public interface ITaskService
	{
		[OperationContract]
		Guid Create(CreateTaskInfo info);

		[OperationContract]
		void Update(UpdateTaskInfo info);

		[OperationContract]
		Guid[] Close(CloseTicketInfo info);
	}
}
