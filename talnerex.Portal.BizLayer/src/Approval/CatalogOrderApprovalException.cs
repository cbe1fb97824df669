/*
 * Exception thrown by catalog order approval for missing deciders, bookings or ambiguous orders.
 */
using System;

namespace talnerex.Portal.BizLayer.Approval
{
    public class CatalogOrderApprovalException : Exception
    {
        public CatalogOrderApprovalException()
        {
        }

        public CatalogOrderApprovalException(string message) : base(message)
        {
        }
    }
}
