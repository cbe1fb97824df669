/*
 * Handles a grid layout delete event, registered through its attribute, by clearing the cached
 * column info for every culture of the deleted layout's id.
 */
using System;
using System.Security.Principal;
using talnerex.SPS.BizLayer.Services.Events;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Licensing;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;

namespace talnerex.SPS.WebUI.Components.Logic
{
    public class Events
    {
        [SpsEventCodeBehindMethod("c7a6c71a-782a-4f19-b96b-1803dfd435e0", "3aa3380c-b15a-4dde-8e6c-10f7a57096e8", "SPSGridLayoutOnDelete", "Handles a delete of the GridLayout.", "aa39466f-daf8-4e9b-af2d-8f9861458654", null)]      
        public static void OnDelete(EventObject eventArg)
        {            
            SPSObject spsObj = eventArg.SpsObject;

            // Expects the event object's dataset to hold an SPSContentClassGridLayoutBase table
            // with at least one row; the first row's ID is the deleted layout.
            Guid gridLayoutIdToDelete = (Guid)spsObj.ObjectDataSet.Tables["SPSContentClassGridLayoutBase"].Rows[0]["ID"];

            GridLayoutManager.DeleteCollInfoCashAllCultures(gridLayoutIdToDelete);
        }
    }    
}
