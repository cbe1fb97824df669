/*
 * Provides paged, resumable service calls for derived wrappers. Before each request,
 * `PrepareRequest` stamps it with the last ID and page size. After the reply, `HandleResponse`
 * records the server's `LastID` and the row count reached. This state is kept once per request
 * type, so different queries page independently, while two interleaved listings of the same query
 * share one state.
 */
using System;
using System.Collections.Generic;
using Valnonex.Empirum.Common.Wcf;
using Valnonex.Common;
using Valnonex.Empirum.Api;
using Valnonex.Empirum.Api.Service;

namespace talnerex.Empirum.Api.Service.V14Sp1
{
    public abstract class ServiceWrapperSequence : ServiceWrapperBase, IServiceWrapperSequence
    {
        /// <summary>
        /// Holds one request type's paging state, starting at -1 for both fields.
        /// </summary>
        class LastIdToRow
        {
            public int _lastId = -1;
            public int _currentRow = -1;
        }

        /// <summary>
        /// Page size sent with every request. The setter affects only requests prepared afterwards.
        /// </summary>
        private int _maxRows = 3000;

        protected U GetResponse<T, U>(ServiceMethod<T, U> requestMethod, int currentRow)
            where T : SeqableRequest, new()
            where U : SeqableResponse
        {
            return GetResponse<T, U>(requestMethod, currentRow, "Empirum service error");
        }
        /// <summary>
        /// If the call throws, `HandleResponse` is skipped, so the stored position does not
        /// advance. Only service faults are wrapped; other exceptions propagate unchanged.
        /// </summary>
        protected U GetResponse<T, U>(ServiceMethod<T, U> requestMethod, int currentRow, string errorMessage) 
            where T : SeqableRequest, new()
            where U : SeqableResponse
        {
            T request = new T();
            PrepareRequest(request, currentRow);

            U response;
            try
            {
                response = requestMethod.Invoke(request);
            }
            catch (System.ServiceModel.FaultException<Valnonex.Empirum.Common.Wcf.ServiceFault> e)
            {
                string error = string.Format("{0}. Code:{1}; Reason:{2}", errorMessage, e.Detail.FaultID, e.Detail.Message);
                SPS.Instrumentation.Logger.Error(error);
                throw new EmpirumException(error, e);
            }
            HandleResponse(request, response, currentRow);
            return response;
        }

        private Dictionary<Type, LastIdToRow> _idToRow;

        public ServiceWrapperSequence(ServiceConnectionInfo connectionInfo) : base(connectionInfo)
        {
            _idToRow = new Dictionary<Type, LastIdToRow>();
        }

        public int MaxRows
        {
            set { _maxRows = value; }
        }
        private void ResetSequence(Type forType)
        {
            if (!_idToRow.ContainsKey(forType))
            {
                _idToRow.Add(forType, new LastIdToRow());
            }
            else
            {
                _idToRow[forType] = new LastIdToRow();
            }
        }

        /// <summary>
        /// Row 0 restarts the sequence with `LastID` -1. Any other row must equal the total stored
        /// from the previous reply, or `ApplicationException` is thrown.
        /// </summary>
        internal void PrepareRequest(SeqableRequest request, int currentRow)
        {
            base.PrepareRequest(request);
            if (currentRow == 0)
            {
                ResetSequence(request.GetType());
            }
            else
            {
                if(!_idToRow.ContainsKey(request.GetType()) || currentRow != _idToRow[request.GetType()]._currentRow)
                {
                    throw new ApplicationException("Internal Sequence error!");
                }
            }
            request.LastID = _idToRow[request.GetType()]._lastId;
            request.MaxRows = _maxRows;
        }

        /// <summary>
        /// The position advances by `FetchedRows`; for example, 3000 + 2500 gives 5500.
        /// </summary>
        internal void HandleResponse(SeqableRequest request, SeqableResponse response, int currentRow)
        {
            _idToRow[request.GetType()]._lastId = response.LastID;
            _idToRow[request.GetType()]._currentRow = currentRow + response.FetchedRows;
        }

    }
}
