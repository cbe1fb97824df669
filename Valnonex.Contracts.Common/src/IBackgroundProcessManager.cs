/*
 * Manages background processes in two styles. StartNew takes a delegate over a BackgroundProcess
 * and returns that process. StartOperation returns a Guid, which later UpdateOperation,
 * FinishOperation, DeleteOperation or MakeOperationCanceled calls refer to. Status text is given
 * either as a plain string or as a ValueLocalizationInfo resource reference, and processes can be
 * looked up, listed or cancelled by id.
 */
using Valnonex.Contracts.Common.BackgroundProcessing;
using System;

namespace Valnonex.Contracts.Common
{
    public interface IBackgroundProcessManager
    {
        BackgroundProcess StartNew(Action<BackgroundProcess> action);

        BackgroundProcess GetProcess(Guid id);

        BackgroundProcessInfo GetProcessInfo(Guid id);

        bool CancelProcess(Guid id);

        BackgroundProcessInfo[] GetProcessInfos();

        StartAsyncOperationResult CreateAsyncOperation(BackgroundProcess processInfo, Action<StartAsyncOperationResult> init);

        Guid StartOperation(string operationName, string statusDetails, string cancellationUrl);

        Guid StartOperation(ValueLocalizationInfo operationName, ValueLocalizationInfo statusDetails, string cancellationUrl);

        void UpdateOperation(Guid operationId, string statusDetails, int position);

        void UpdateOperation(Guid operationId, ValueLocalizationInfo statusDetails, int position);

        void FinishOperation(Guid operationId, string details);

        void FinishOperation(Guid operationId, ValueLocalizationInfo details);

        void DeleteOperation(Guid operationId);

        void MakeOperationCanceled(Guid operationId);
    }
}
