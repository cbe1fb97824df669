using System;
using System.Collections.Generic;
using talnerex.Portal.Common.DataContracts;

namespace talnerex.Portal.UI.Utility
{
    /// <summary>
    /// Defines helper methods for specific search request.
    /// </summary>
    /// <remarks>
    /// Is for internal use only.
    /// </remarks>
    public static class SearchHelper
    {
        /// <summary>
        /// Helper method which gets base part of 'where' expression for service search.
        /// </summary>
        /// <param name="searchCriteria">
        /// Search criteria.
        /// </param>
        /// <param name="combineType">
        /// Combine type.
        /// </param>
        /// <returns>
        /// Returns base part of 'where' expression for service search.
        /// </returns>
        internal static string GetBaseSearchServiceExpression(string searchCriteria, CombineType combineType)
        {
            // Each column gets its own LIKE clause, and the clauses are ORed together. The whole
            // group is wrapped in parentheses so callers can AND further conditions onto it
            // without changing precedence. With four columns this gives "(c1 OR c2 OR c3 OR c4)".
            return string.Format("({0})", string.Join(
                " OR ",
                new string[]
				{
					PageHelper.DefineLikeSearchCriteria("SSPName", searchCriteria, combineType),
                    PageHelper.DefineLikeSearchCriteria("ArticleID", searchCriteria, combineType),
					PageHelper.DefineLikeSearchCriteria("SSPDescription", searchCriteria, combineType),
					PageHelper.DefineLikeSearchCriteria("Tags", searchCriteria, combineType)
                            
                }));
        }

        /// <summary>
        /// Helper method which gets base part of 'where' expression for booking search.
        /// </summary>
        /// <param name="searchCriteria">
        /// Search criteria.
        /// </param>
        /// <param name="combineType">
        /// Combine type.
        /// </param>
        /// <returns>
        /// Returns base part of 'where' expression for booking search.
        /// </returns>
        internal static string GetBaseSearchBookingExpression(string searchCriteria, CombineType combineType)
        {
            // The "Service." prefixed columns match on the booking's related service rather than
            // on the booking itself.
            return string.Format("({0})",
                string.Join(
                    " OR ",
                    new string[]
					{
						PageHelper.DefineLikeSearchCriteria("ServiceName", searchCriteria, combineType),
						PageHelper.DefineLikeSearchCriteria("ServiceID", searchCriteria, combineType),
						PageHelper.DefineLikeSearchCriteria("Service.SSPDescription", searchCriteria, combineType),
						PageHelper.DefineLikeSearchCriteria("Service.Tags", searchCriteria, combineType),
                        PageHelper.DefineLikeSearchCriteria("BookingID", searchCriteria, combineType)
                    }));
        }

        /// <summary>
        /// Helper method which gets base part of 'where' expression for incident search.
        /// </summary>
        /// <param name="searchCriteria">
        /// Search criteria.
        /// </param>
        /// <param name="combineType">
        /// Combine type.
        /// </param>
        /// <returns>
        /// Returns base part of 'where' expression for incident search.
        /// </returns>
        internal static string GetBaseSearchIncidentExpression(string searchCriteria, CombineType combineType)
        {
            // The last term also matches portal-visible journal solutions of incident activities.
            // The incident type id selects the incident relation column.
            return string.Format("({0})", string.Join(
                    " OR ",
                    new string[]
					{
						PageHelper.DefineLikeSearchCriteria("Subject", searchCriteria, combineType),
						PageHelper.DefineLikeSearchCriteria("TicketNumber", searchCriteria, combineType),
						PageHelper.DefineLikeSearchCriteria("DescriptionHTML", searchCriteria, combineType),
						PageHelper.DefineLikeSearchCriteria("SolutionHTML", searchCriteria, combineType),
						GetExistsInJournalSearchCriteriaWhereExpression(searchCriteria, combineType, SVMConst.IncidentTypeId)
                    }));
        }

        /// <summary>
        /// Helper method which gets base part of 'where' expression for change search.
        /// </summary>
        /// <param name="searchCriteria">
        /// Search criteria.
        /// </param>
        /// <param name="combineType">
        /// Combine type.
        /// </param>
        /// <returns>
        /// Returns base part of 'where' expression for change search.
        /// </returns>
        internal static string GetBaseSearchChangeExpression(string searchCriteria, CombineType combineType)
        {
            // Same shape as the incident search, but the change request type id selects the change
            // request relation column for the journal subquery.
            return string.Format("({0})", string.Join(
                    " OR ",
                    new string[]
					{
						PageHelper.DefineLikeSearchCriteria("Subject", searchCriteria, combineType),
						PageHelper.DefineLikeSearchCriteria("TicketNumber", searchCriteria, combineType),
						PageHelper.DefineLikeSearchCriteria("DescriptionHTML", searchCriteria, combineType),
						PageHelper.DefineLikeSearchCriteria("SolutionHTML", searchCriteria, combineType),
						GetExistsInJournalSearchCriteriaWhereExpression(searchCriteria, combineType, SVMConst.ChangeRequestTypeId)
                    }));
        }

        /// <summary>
        /// Helper method which gets base part of 'where' expression for KB article search.
        /// </summary>
        /// <param name="searchCriteria">
        /// Search criteria.
        /// </param>
        /// <param name="combineType">
        /// Combine type.
        /// </param>
        /// <returns>
        /// Returns base part of 'where' expression for KB article search.
        /// </returns>
        internal static string GetBaseSearchKbArticleExpression(string searchCriteria, CombineType combineType)
        {
            return string.Format("({0})", string.Join(
                    " OR ",
                    new string[]
					{
						PageHelper.DefineLikeSearchCriteria("Subject", searchCriteria, combineType),
                        PageHelper.DefineLikeSearchCriteria("ArticleID", searchCriteria, combineType),
						PageHelper.DefineLikeSearchCriteria("Keywords", searchCriteria, combineType),
						PageHelper.DefineLikeSearchCriteria("Service.Tags", searchCriteria, combineType),
						PageHelper.DefineLikeSearchCriteria("Solution", searchCriteria, combineType)
                    }));
        }

        /// <summary>
        /// Helper method which gets base part of 'where' expression for announcement search.
        /// </summary>
        /// <param name="searchCriteria">
        /// Search criteria.
        /// </param>
        /// <param name="combineType">
        /// Combine type.
        /// </param>
        /// <returns>
        /// Returns base part of 'where' expression for announcement search.
        /// </returns>
        internal static string GetBaseSearchAnnouncementExpression(string searchCriteria, CombineType combineType)
        {
            return string.Format("({0})", string.Join(
                " OR ",
                new string[]
                            {
					            PageHelper.DefineLikeSearchCriteria("Subject", searchCriteria, combineType),
					            PageHelper.DefineLikeSearchCriteria("ObjectID", searchCriteria, combineType),
					            PageHelper.DefineLikeSearchCriteria("MessageHTML", searchCriteria, combineType)
                            }));
        }

        /// <summary>
        /// Helper method which gets base part of 'where' expression for hardware search.
        /// </summary>
        /// <param name="searchCriteria">
        /// Search criteria.
        /// </param>
        /// <param name="combineType">
        /// Combine type.
        /// </param>
        /// <returns>
        /// Returns base part of 'where' expression for hardware search.
        /// </returns>
        internal static string GetBaseSearchHardwareExpression(string searchCriteria, CombineType combineType)
        {
            // The final term matches the object's type display name through a subquery. It joins
            // BasicSchemaObjectType on the record's TypeID, so a hardware item is found by its
            // type name too.
            return string.Format("({0})", string.Join(
                " OR ",
                new string[]
                            {
                                PageHelper.DefineLikeSearchCriteria("Name", searchCriteria, combineType),
                                PageHelper.DefineLikeSearchCriteria("T(SPSComputerClassBase).Name", searchCriteria, combineType),
                                PageHelper.DefineLikeSearchCriteria("SKU.Manufacturer.Name", searchCriteria, combineType),
                                PageHelper.DefineLikeSearchCriteria("ManufacturerName", searchCriteria, combineType),
                                PageHelper.DefineLikeSearchCriteria("SKU.Name", searchCriteria, combineType),
                                PageHelper.DefineLikeSearchCriteria("SKU.Type.DisplayString", searchCriteria, combineType),
                                PageHelper.DefineLikeSearchCriteria("InventoryNumber", searchCriteria, combineType),
                                PageHelper.DefineLikeSearchCriteria("SerialNumber", searchCriteria, combineType),
                                string.Format("EXISTS(SUBQUERY(BasicSchemaObjectType as sot, sot.DisplayName, sot.id = base.T(SPSCommonClassBase).TypeID AND ({0})))", PageHelper.DefineLikeSearchCriteria("sot.DisplayName", searchCriteria, combineType))
                            }));
        }


        /// <summary>
        /// Helper method which gets base part of 'where' expression for order search.
        /// </summary>
        /// <param name="searchCriteria">
        /// Search criteria.
        /// </param>
        /// <param name="combineType">
        /// Combine type.
        /// </param>
        /// <param name="currentUser">
        /// Current user.
        /// </param>
        /// <returns>
        /// Returns base part of 'where' expression for order search.
        /// </returns>
        internal static string GetBaseSearchOrderExpression(string searchCriteria, CombineType combineType, Guid currentUser)
        {
            // The text match is grouped before the user filter, so the Requestor/RequestFor
            // restriction applies to every alternative. Without the outer parentheses, AND would
            // bind only to {4}. Both {5} placeholders take the same Guid, quoted as a string
            // literal. The verbatim string keeps its line break and tabs inside the expression.
            return string.Format(@"(EXISTS(SUBQUERY(SVCServiceBookingClassBase As B, B.ID, B.Order = base.ID AND ({0} OR {1} OR {2}))) OR {3} OR {4})
							AND	(Requestor = '{5}' OR RequestFor = '{5}')"
                , PageHelper.DefineLikeSearchCriteria("B.ServiceName", searchCriteria, combineType)
                , PageHelper.DefineLikeSearchCriteria("B.Service.SSPDescription", searchCriteria, combineType)
                , PageHelper.DefineLikeSearchCriteria("B.Service.Tags", searchCriteria, combineType)
                , PageHelper.DefineLikeSearchCriteria("Reason", searchCriteria, combineType)
                , PageHelper.DefineLikeSearchCriteria("TicketNumber", searchCriteria, combineType),
                currentUser);
        }

        /// <summary>
        /// Helper method which gets search criteria where expression of activity within journal entry value.
        /// </summary>
        /// <param name="searchCriteria">
        /// Search criteria.
        /// </param>
        /// <param name="combineType">
        /// Combine type.
        /// </param>
        /// <param name="ciTypeId">
        /// TypeId of activity.
        /// </param>
        /// <returns>
        ///  Returns search criteria where expression of activity within journal entry value.
        /// </returns>
        private static string GetExistsInJournalSearchCriteriaWhereExpression(string searchCriteria, CombineType combineType, Guid ciTypeId)
        {
            // Activity types other than incident and change request fall back to relating on the
            // parent's own [Expression-ObjectID].
            var relationColumn = "[Expression-ObjectID]";
            if (ciTypeId == SVMConst.IncidentTypeId)
            {
                relationColumn = "[UsedInTypeSPSActivityTypeIncident]";
            }
            else if (ciTypeId == SVMConst.ChangeRequestTypeId)
            {
                relationColumn = "[UsedInTypeSVMChangeRequestType]";
            }

            // The subquery alias must differ from "base", which refers to the outer row in the
            // relation condition.
            var weUnitOfWorkAlias = "U";
            // All four conditions are ANDed. The entry must belong to the outer activity, be
            // visible in the portal, and have a non-null OriginalSolutionHtml that matches the
            // text.
            var subQueryWhereExpressions = new List<string>()
                        {
                            string.Format("{0}.[Expression-ObjectID] = base.{1}", weUnitOfWorkAlias, relationColumn),
                            string.Format("{0}.VisibleInPortal = 1", weUnitOfWorkAlias),
                            string.Format("{0}.OriginalSolutionHtml IS NOT NULL", weUnitOfWorkAlias),
                            PageHelper.DefineLikeSearchCriteria( string.Format("{0}.OriginalSolutionHtml", weUnitOfWorkAlias), searchCriteria, combineType)
                        };

            // For an incident this yields "EXISTS(SUBQUERY(SPSActivityClassUnitOfWork as U, U.ID,
            // U.[Expression-ObjectID] = base.[UsedInTypeSPSActivityTypeIncident] AND
            // U.VisibleInPortal = 1 AND U.OriginalSolutionHtml IS NOT NULL AND <like clause>))".
            return string.Format("EXISTS(SUBQUERY(SPSActivityClassUnitOfWork as {0}, {0}.ID, {1}))", weUnitOfWorkAlias, string.Join(" AND ", subQueryWhereExpressions.ToArray()));
        }
    }
}
