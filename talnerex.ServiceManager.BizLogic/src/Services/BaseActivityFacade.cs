/*
 * Creates activity components by reflection and relays each component's ModifyingDataObjectEvent
 * through the facade's own event. Subscribers to the facade therefore see modifications from every
 * component created through CreateBusinessComponent.
 */
using System;
using talnerex.ServiceManager.BizLogic.Components;
using talnerex.SPS.BizLayer.Services.Events;

namespace talnerex.ServiceManager.BizLogic.Services
{
    public class BaseActivityFacade<TBusinessComponent> where TBusinessComponent : ActivityBase
    {
        protected TBusinessComponent CreateBusinessComponent(Guid activityObjectId)
        {
            // TBusinessComponent needs a public constructor that takes a Guid. Without one,
            // Activator.CreateInstance throws at run time.
            TBusinessComponent result = (TBusinessComponent)Activator.CreateInstance(typeof(TBusinessComponent), activityObjectId);
            result.ModifyingDataObjectEvent += OnComponentDataModifiyingEvent;
            return result;
        }

        private void OnComponentDataModifiyingEvent(object sender, ModifyingDataObjectEventArgs e)
        {
            // With no subscribers the event is null, and the relayed notification is dropped.
            if (ModifyingDataObjectEvent != null)
                ModifyingDataObjectEvent(sender, e);
        }

        public event EventHandler<ModifyingDataObjectEventArgs> ModifyingDataObjectEvent;
    }
}
