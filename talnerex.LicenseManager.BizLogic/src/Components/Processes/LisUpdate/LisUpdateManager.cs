/*
 * Runs the LIS update as an ordered list of steps under a machine-wide named mutex, tracking
 * progress, sending progress notifications and storing the current step in application storage so
 * that an interrupted run can resume. ExecuteProcess and RecoveryProcess both create a fresh
 * progress object and call ProcessUpdates. ProcessUpdates builds a ProcessExecutionContext, fills
 * it with the static step list and runs it. The context stores each step's ResourceId under
 * StepStorageInfo.StorageKey before executing that step, and it deletes the key only after every
 * step has succeeded. After the steps, a batch that recovers demand objects and activates the
 * inventory demands worker is queued on the BizLogic process manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

using Valnonex.Common;
using Valnonex.DataProcessing.Contracts;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.WorkProcess.Core;
using Valnonex.WorkProcess.Core.Processing;

using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate.ProcessSteps;
using talnerex.LicenseManager.BizLogic.Components.Progress;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors;
using talnerex.LicenseManager.BizLogic.Processing.WorkItems;
using talnerex.LicenseManager.BizLogic.Repository;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate
{
  public class LisUpdateManager : BusinessProcessContainer, ILisUpdateManager
  {
    /// <summary>
    /// ExecuteProcess and RecoveryProcess both open this mutex name, so a normal run and a recovery
    /// run wait on the same lock.
    /// </summary>
    public static string SyncName = @"Global\90BF1441-1AFB-44FE-BE11-ED54205159A9";

    private MultilingualProcessProgress _progress;
    /// <summary>
    /// True only while RecoveryProcess runs. ProcessUpdates hands it to the context, where it stops
    /// a recovery from starting at the first step when no step was stored.
    /// </summary>
    private bool _isRecovery;

    /// <summary>
    /// This list sets the execution order. A resumed run seeks by each step's ResourceId, so
    /// reordering or renaming steps changes where an interrupted run picks up, and if two steps
    /// shared a ResourceId a resume would always land on the first. The instances are static and
    /// reused by every run.
    /// </summary>
    private static readonly List<ILisUpdateProcessStep> ProcessStepList = new List<ILisUpdateProcessStep>()
    {
      new ProcessDeletedLicenseModelsStep(),
      new PrepareSoftwareProductsStep(),
      new CreateNewSoftwareProductsStep(),
      new ProcessUpdatedSoftwareTemplatesStep(),
      new ProcessApplicationMatchEntriesStep(),
      new ProcessLicensesStep(),
      new ProcessFingerprintsStep(),
      new ProcessCustomSoftwareWithPossibleLISTemplateStep(),
      new ProcessVolumeLicenseAgreementTypesStep()
    };        

    private LisUpdateManager()
    {
    }

    public static LisUpdateManager Instance
    {
      get { return SingletonProvider.Instance; }
    }

    [SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "nothing to do with it" )]
    protected override void ExecuteProcess()
    {
      // The mutex is created unowned and disposed by using. ReleaseMutex sits in finally, so it
      // runs even when a step throws and the exception propagates.
      using (var mutex = new Mutex(false, SyncName))
      {
        LogHelper.WriteLog( "Activating LIS processing...", LogType.INFO );
        TryEnterMutex( mutex, -1 );
        try
        {
          _progress = new MultilingualProcessProgress();
          ProcessUpdates();
        } finally
        {
          // Cleared so progress reads only show a running update; calling GetProgress while no run
          // is active reports an empty progress.
          _progress = null;
          mutex.ReleaseMutex();
        }


      }   
    }

    protected override void RecoveryProcess()
    {
      using (var mutex = new Mutex(false, SyncName))
      {
        _isRecovery = true;
        LogHelper.WriteLog( "Activating LIS update recovery processing...", LogType.INFO );
        TryEnterMutex( mutex, -1 );
        try
        {
          _progress = new MultilingualProcessProgress();
          ProcessUpdates();
        } finally
        {
          _progress = null;
          _isRecovery = false;
          mutex.ReleaseMutex();
        }
      }
    }

    [ExcludeFromCodeCoverage]
    public ProcessProgress GetProgress()
    {
      return (_progress ?? new MultilingualProcessProgress()).Localize();
    }

    private void ProcessUpdates()
    {
      // A new context is built for every run, so only the manager's own StepExecute subscribers
      // carry over. They receive each step's MultilingualProcessStep as the sender before that
      // step starts.
      var context = new ProcessExecutionContext( _isRecovery );
      if (_stepExecute != null)
        context.StepExecute += _stepExecute;

      foreach (var step in ProcessStepList)
      {        
        context.Items.Add( step );
      }
      context.Run( _progress );

      // This point is reached only when Run returns normally, because a failing step rethrows out
      // of Run and no batch is queued. A recovery with no stored step still reaches this point and
      // queues the batch.
      RecoveryAction action = RecoveryAction.RecoverDeletedObjects | RecoveryAction.ReactivateObjectsInWrongState;
      var batchWork = new BatchWorkItem( new RecoveryObjectsManagerWork( RecoveryTarget.Demands, action ) );
      batchWork.AddWork( new ActivateEngineWork<IInventoryDemandsWorker>() );

      // Processing BL manager. Asynchronous invocation of inventory demands worker to process the demands for new software (if provided by LIS update process)
      BizLogicProcessManager.Instance.Queue.Add( batchWork );
    }

    private EventHandler _stepExecute;
    internal event EventHandler StepExecute
    {
      add { _stepExecute += value; }
      remove { _stepExecute -= value; }
    }

    #region Singleton pattern

    private class SingletonProvider
    {
      internal static readonly LisUpdateManager Instance = new LisUpdateManager();
    }

    #endregion
  }

  /// <summary>
  /// Runs one pass over its steps. It skips ahead to the step named in application storage, adds an
  /// entry per step to the shared progress object and sends progress notifications through
  /// IWebApiClient.
  /// </summary>
  internal class ProcessExecutionContext
  {
    private readonly bool _isRecovery;

    private EventHandler _stepExecute;
    [ExcludeFromCodeCoverage]
    internal event EventHandler StepExecute
    {
      add { _stepExecute += value; }
      remove { _stepExecute -= value; }
    }

    internal ProcessExecutionContext( bool isRecovery )
    {
      _isRecovery = isRecovery;
    }

    private Collection<ILisUpdateProcessStep> _list;
    public Collection<ILisUpdateProcessStep> Items
    {
      get
      {
        return _list ?? ( _list = new Collection<ILisUpdateProcessStep>() );
      }
    }

    public void Run( MultilingualProcessProgress progress )
    {   
      // An empty list returns before SetAppStorageStartStep reads Items[0]. It also keeps the
      // percentage divisor above zero.
      if (Items.Count <= 0) return;

      // i counts executed steps, not list positions. Skipped steps never reach i++, so resuming at
      // the fourth of nine steps labels it "Step 1/9" and reports 11 percent.
      int i = 1;
      int stepCount = Items.Count;

      var storedStep = SetAppStorageStartStep();

      // execution cannot continue
      if (storedStep == null) return;

      foreach (var step in Items)
      {
        // Steps are skipped until one's ResourceId equals the stored name. If none matches, every
        // step is skipped, yet the run still reports completion and deletes the stored key.
        if (storedStep != null && storedStep.Name != step.StepProgressInfo.ResourceId)
        { // seek is not completed yet
          continue;
        }
        
        storedStep = null;
        StorageHelper.UpdateInfo( StepStorageInfo.StorageKey, new StepStorageInfo( step.StepProgressInfo.ResourceId ) ); // store step name so that we will know it is continuing the work after a refresh occurs

        var stepLocalized = BaseProcessStep.GetLocalized( "Step" );
        var args = new ResourceString( string.Format( "{0} {1}/{2}: {3}", stepLocalized, i, stepCount, step.StepProgressInfo ) );
        var scopedProgress = new MultilingualProcessStep( args );
        if (_stepExecute != null) _stepExecute(scopedProgress, EventArgs.Empty);
        scopedProgress.State = ProcessStepState.Running;
        progress.Steps.Add( scopedProgress );
        LisUpdateProgressChanged(LisUpdateProgressState.Running, i, stepCount, step.StepProgressInfo.ToString());

        try
        {
          LogHelper.Log.Info("LIS Update: Running step '{0}'", scopedProgress.Name);
          step.Execute();
          scopedProgress.State = ProcessStepState.Finished;
          //// Ensure scope message is empty, cause in success-case no more info will be shown
          scopedProgress.CurrentOperation = string.Empty;
          LogHelper.Log.Debug("LIS Update: Step '{0}' has been completed successfully", scopedProgress.Name);
        }
        catch (Exception e)
        {
          LogHelper.Log.Debug("LIS Update: Error occurred in step '{0}'. {1}", i, scopedProgress.Name);
          // The step is marked Failed with its error on the shared progress, the notification
          // reports 0 percent, and the exception is rethrown. The storage key keeps this step's
          // name, so a later run restarts at this step.
          scopedProgress.State = ProcessStepState.Failed;
          scopedProgress.Error = new MultilingualProcessError( e );
          LisUpdateProgressChanged( LisUpdateProgressState.ErrorOccured, 0, "" );
          throw;
        }

        i++;
      } // end foreach
     
      // Reached only when no step threw. Deleting the key afterwards means the next normal run
      // starts again at the first step.
      LisUpdateProgressChanged(LisUpdateProgressState.Completed, 1, 1, string.Empty); // complete

      StorageHelper.DeleteInfo( StepStorageInfo.StorageKey );
    }

    /// <summary>
    /// A stored entry takes precedence in both modes, so a normal run also resumes an interrupted
    /// one. Without an entry, recovery returns null and Run exits, while a normal run writes the
    /// first step's ResourceId before returning it.
    /// </summary>
    private StepStorageInfo SetAppStorageStartStep()
    {
      var storedStep = StorageHelper.GetInfo( StepStorageInfo.StorageKey, typeof( StepStorageInfo ) ) as StepStorageInfo;
      if (storedStep != null)
        return storedStep;

      if (_isRecovery)
        return null;

      // start point is always first step since nothing was stored
      storedStep = new StepStorageInfo( Items[0].StepProgressInfo.ResourceId );
      StorageHelper.UpdateInfo( StepStorageInfo.StorageKey, storedStep );

      return storedStep;
    }

    /// <summary>
    /// Turns a 1-based step number into a truncated percentage: step 3 of 9 gives 3/9*100 = 33.3,
    /// cast to 33, with the details "3/9: &lt;step text&gt;". Completed always reports 100 and
    /// keeps the details unchanged.
    /// </summary>
    private void LisUpdateProgressChanged(LisUpdateProgressState state, int currentindex, int total, string details)
    {
      // keep 100 for completed state in any situation
      int percent = state == LisUpdateProgressState.Completed ? 100 : (int)((decimal)currentindex / total * 100);

      // keep empty details if operation is completed
      details = state == LisUpdateProgressState.Completed ? details : $"{currentindex}/{total}: {details}";

      // call other method
      LisUpdateProgressChanged(state, percent, details);
    }

    /// <summary>
    /// Any failure in resolving IWebApiClient or in sending is logged as a warning and swallowed,
    /// so a notification problem does not stop a step or the run.
    /// </summary>
    private void LisUpdateProgressChanged(
      Valnonex.DataProcessing.Contracts.LisUpdateProgressState state, int percent = 0, string details = "")
    {
      try
      {
        LisUpdateProgressChangedInfo progress = new LisUpdateProgressChangedInfo
        {
          State = state,
          Details = details,
          ProgressPercentage = percent,
        };

        var target = Valnonex.Hosting.Contracts.DependencyResolver.ServiceLocator.Current.GetInstance<IWebApiClient>();
        target.Run(new Guid("c061abc2-441d-ce40-05a4-08d82e745a9f"), new[] { new Argument("progressInfo", progress) });
      }
      catch(Exception e)
      {
        LogHelper.WriteLog("Could not update user notification. " + e.Message, LogType.WARNING);
      }
    }
  }

  /// <summary>
  /// Stored by StorageHelper under StorageKey. Name holds the ResourceId of the step that a run
  /// should resume at.
  /// </summary>
  [Serializable]
  [ExcludeFromCodeCoverage]
  public class StepStorageInfo : StorageInfo
  {
    public const string StorageKey = @"LisProgressStep";

    public string Name { get; set; }

    internal StepStorageInfo() // xmldeserialization purpose
    {       
    }

    internal StepStorageInfo( string name )
    {
      Name = name;
    }

    public override void Increment( StorageInfo lastInfo )
    {
      // nothing to do here
    }
  }
}
