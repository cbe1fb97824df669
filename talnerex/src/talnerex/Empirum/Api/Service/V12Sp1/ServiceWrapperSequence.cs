/*
 * Keeps a paging cursor per request type so that large result sets can be read in pages of MaxRows
 * rows. A caller passes the row position it has reached: 0 starts over, and any later call must
 * pass exactly the position recorded after the previous page of that type. PrepareRequest writes
 * the last seen ID and the page size into the outgoing request. HandleResponse records the
 * returned last ID and the advanced row count, but only after a successful call.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Valnonex.Common;
using Valnonex.Empirum.Api;
using Valnonex.Empirum.Api.Service;
using talnerex.SPS.Instrumentation;


namespace talnerex.Empirum.Api.Service.V12Sp1
{
    public abstract class ServiceWrapperSequence : ServiceWrapperBase, IServiceWrapperSequence
    {
        /// <summary>
        /// Both fields start at -1, so the first request of a sequence is sent with LastID -1.
        /// </summary>
        private class LastIdToRow
        {
            public int _lastId = -1;
            public int _currentRow = -1;
        }

        /// <summary>
        /// Page size requested from the service; defaults to 3000 and can only be changed through
        /// the write-only MaxRows setter.
        /// </summary>
        private int _maxRows = 3000;

        public int MaxRows
        {
            set { _maxRows = value; }
        }

        /// <summary>
        /// One cursor per concrete request type; an entry exists only after a call with row 0 for
        /// that type.
        /// </summary>
        private Dictionary<Type, LastIdToRow> _idToRow;

        public ServiceWrapperSequence(ServiceConnectionInfo connectionInfo) : base(connectionInfo)
        {
            _idToRow = new Dictionary<Type, LastIdToRow>();
        }

        /// <summary>
        /// Replaces any existing cursor with a new one, discarding the old position.
        /// </summary>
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

        protected U GetResponse<T, U>(ServiceMethod<T, U> requestMethod, int currentRow) where T : SeqableRequest, new()
                                                                                         where U : SeqableResponse
        {
            return GetResponse(requestMethod, currentRow, "Empirum service error");
        }

        protected U GetResponse<T, U>(ServiceMethod<T, U> requestMethod, int currentRow, string errorMessage) 
                                                                                    where T : SeqableRequest, new()
                                                                                    where U : SeqableResponse
        {
            T request = new T();
            PrepareRequest(request, currentRow);
            U response;
            try
            {
                response = requestMethod(request);
            }
            catch (FaultException<ServiceFault> e)
            {
                // The fault's ID and message are appended to the caller's text before it is logged
                // and wrapped, with the original fault kept as the inner exception.
                string message = string.Format("{0}. Code:{1}; Reason:{2}", errorMessage, e.Detail.FaultID, e.Detail.Message);
                Logger.Error(message);
                throw new EmpirumException(message, e);
            }
            // Runs only after a successful call, so a fault leaves the cursor unchanged and the
            // same row can be tried again.
            HandleResponse(request, response, currentRow);
            return response;
        }

        internal void PrepareRequest(SeqableRequest request, int currentRow)
        {
            base.PrepareRequest(request);
            if (currentRow == 0)
            {
                ResetSequence(request.GetType());
            }
            else if (!_idToRow.ContainsKey(request.GetType()) || currentRow != _idToRow[request.GetType()]._currentRow)
            {
                // Thrown when a nonzero row was never started with 0 for this request type, or
                // when it skips or repeats a page.
                throw new ApplicationException("Internal Sequence error!");
            }
            // The element type of the response has no role here: the request's runtime type alone
            // selects the cursor.
            request.LastID = _idToRow[request.GetType()]._lastId;
            request.MaxRows = _maxRows;
        }

        internal void HandleResponse(SeqableRequest request, SeqableResponse response, int currentRow)
        {
            _idToRow[request.GetType()]._lastId = response.LastID;
            // Example: starting at row 0, a response with FetchedRows 3000 stores 3000. The next
            // call must pass 3000; passing 2999 or 6000 throws in PrepareRequest.
            _idToRow[request.GetType()]._currentRow = currentRow + response.FetchedRows;
        }
    }
}
