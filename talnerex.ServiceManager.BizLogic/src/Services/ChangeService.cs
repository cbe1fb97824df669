/*
 * Carries out change-request operations by building an ActivityChangeRequest for the given id and
 * calling it. Close, CreateChange and Withdraw build the component through
 * CreateBusinessComponent, so their modification events reach the facade's subscribers. AddComment
 * and NotifyChangeRequestCreated construct the component directly, so nothing they modify is
 * relayed.
 */
using System;
using System.Linq;
using Valnonex.Common.Html;
using talnerex.ServiceManager.BizLogic.Components;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.ServiceContracts;

namespace talnerex.ServiceManager.BizLogic.Services
{
    public class ChangeService : BaseActivityFacade<ActivityChangeRequest>, IChangeService
    {
        #region IChangeService Members

        public Guid[] Close(Guid[] changeIds, ChangeCloseInfo info)
        {
            // The same info is applied to every change. SelectMany joins the Guid arrays returned
            // by each Close into one result array, in the order of changeIds.
            return changeIds.SelectMany(id =>
            {
                var change = CreateBusinessComponent(id);
                change.SendMailToAttachedUsers = info.SendMailToUsers;
                change.SendMailToInitiator = info.SendMailToInitiator;
                change.InformFurtherUsers = info.InformFurtherUsers;
                return change.Close(info);
            }).ToArray();
        }

        public Guid CreateChange(ChangeInfo info)
        {
            var change = CreateBusinessComponent(info.ObjectID);
            change.CreateChange(info);
            // The id returned is the one the component holds after CreateChange, not the one read
            // from info.
            return change.ObjectId;
        }

        public void Withdraw(Guid changeObjectId, string comments, bool journalEntryVisibleInPortal)
        {
            var change = CreateBusinessComponent(changeObjectId);
            // The comment is passed twice, once as plain text and once converted to HTML.
            change.Withdraw(comments, HtmlConverter.ConvertPlainTextToHtml(comments), journalEntryVisibleInPortal);
        }

        public void AddComment(Guid changeObjectId, string comment, bool visibleInPortal)
        {
            ActivityChangeRequest change = new ActivityChangeRequest(changeObjectId);
            change.AddComment(comment, visibleInPortal, null);
        }

        public void NotifyChangeRequestCreated(Guid changeId, Guid changeTemplateId)
        {
            new ActivityChangeRequest(changeId).HandleExternalChangeCreation(changeTemplateId);
        }

        #endregion IChangeService Members
    }
}
