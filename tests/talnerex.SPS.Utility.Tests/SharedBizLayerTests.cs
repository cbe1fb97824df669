/*
 * Covers two shared business-layer pieces: EventService, checked to hand an event only to
 * subscribers of its own definition, and WorkflowSystemCultureContext, checked to format numbers
 * invariantly inside its using block and to give the caller's culture back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using talnerex.SPS.BizLayer.Objects;
using talnerex.SPS.BizLayer.Services.Events;
using Valnonex.BizLogic.Common.Contexts;
using Xunit;

namespace talnerex.SPS.Utility.Tests
{
  public class SharedBizLayerTests
  {
    [Fact]
    public void EventService_HandsAnEventOnlyToTheHandlersOfItsDefinition()
    {
      EventService service = EventService.Instance;
      service.Initialize();
      List<Guid> reloaded = new List<Guid>();
      List<Guid[]> deleted = new List<Guid[]>();
      service.Subscribe(GenericObjectEvents.OnExternalReload, e => reloaded.Add(((EventObject) e).ObjectID));
      service.Subscribe(GenericObjectEvents.OnDeleteCompleted, e => deleted.Add(((EventOnDeleteCompleted) e).ObjectID));

      Guid objectId = Guid.NewGuid();
      // The event is created from its registered definition, so it has the type the
      // OnExternalReload handler casts to.
      EventObject reload = (EventObject) service.EventDefinitions[GenericObjectEvents.OnExternalReload].CreateInstance();
      reload.ObjectID = objectId;
      service.SendEvent(reload);
      // Sending a delete event for null must reach no OnDeleteCompleted handler, which the empty
      // deleted list confirms.
      service.SendOnDeleteEvent(null);

      Assert.Equal(new[] { objectId }, reloaded);
      Assert.Empty(deleted);
    }

    [Fact]
    public void WorkflowSystemCultureContext_RunsInvariantAndRestoresTheCallersCulture()
    {
      CultureInfo before = Thread.CurrentThread.CurrentCulture;
      // de-DE writes 1.5 as 1,5, so the two assertions can tell the cultures apart.
      Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
      try
      {
        using (new WorkflowSystemCultureContext())
          Assert.Equal("1.5", 1.5.ToString());
        Assert.Equal("1,5", 1.5.ToString());
      }
      finally
      {
        // The thread's culture is put back even if an assertion fails, so later tests on the
        // thread are unaffected.
        Thread.CurrentThread.CurrentCulture = before;
      }
    }
  }
}
