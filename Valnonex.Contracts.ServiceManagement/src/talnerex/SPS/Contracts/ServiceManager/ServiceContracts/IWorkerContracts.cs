using System;

namespace talnerex.SPS.Contracts.ServiceManager.ServiceContracts
{
  /// <summary>Worker engine that deletes attachment files no object refers to any more.</summary>
  public interface IAttachmentCleaner
  {
    void RunCleaning();
  }

  /// <summary>Worker engine that handles change requests whose planned date is reached.</summary>
  public interface IChangeRequestManagerWorker
  {
  }

  /// <summary>Worker engine that closes tickets paused for the user or solved for too long.</summary>
  public interface IIncidentAutoCloserWorker
  {
  }

  /// <summary>Worker engine that reminds responsibles of tickets without progress.</summary>
  public interface IResponsibleReminderWorker
  {
  }

  /// <summary>Worker engine that escalates tickets; keeps its calendar caches up to date.</summary>
  public interface IEscalationWorker
  {
    void UpdateServiceTimeProfileCachedItem(Guid objectId);

    void UpdateCountryHolidayCachedItem(int country);
  }
}
