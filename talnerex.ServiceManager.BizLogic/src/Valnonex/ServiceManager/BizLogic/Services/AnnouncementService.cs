/*
 * Exposes announcement operations through IAnnouncementService by passing each call unchanged to a
 * single Announcement component created in the constructor. Unlike the change and incident
 * services, no call here opens an SpsBizLogicSecurityContext.
 */
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace Valnonex.ServiceManager.BizLogic.Services
{
  public class AnnouncementService : IAnnouncementService
  {
    /// <summary>
    /// Created once per service instance and shared by every call; the private setter stops
    /// subclasses from replacing it.
    /// </summary>
    protected talnerex.ServiceManager.BizLogic.Components.Announcement AnnouncementComponent { get; private set; }

    public AnnouncementService()
    {
      AnnouncementComponent = new talnerex.ServiceManager.BizLogic.Components.Announcement();
    }

    /// <summary>
    /// The additional filter string is passed through without any check or change.
    /// </summary>
    public Announcement[] GetCurrentAnnouncements(string additionalFilter)
    {
      return AnnouncementComponent.GetCurrentAnnouncements(additionalFilter);
    }

    public System.Guid Create(CreateAnnouncementInfo info)
    {
      return AnnouncementComponent.Create(info);
    }

    public void Delete(System.Guid objectId)
    {
      AnnouncementComponent.Delete(objectId);
    }

    public void Update(UpdateAnnouncementInfo info)
    {
      AnnouncementComponent.Update(info);
    }

    public AnnouncementInfo[] GetAnnouncements(GetAnnouncementsInfo info)
    {
      return AnnouncementComponent.GetAnnouncements(info);
    }
  }
}
