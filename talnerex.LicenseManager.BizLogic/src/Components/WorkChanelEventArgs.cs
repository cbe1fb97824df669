/*
 * Declares three parameterless delegates in three namespaces and a generic one-argument
 * EmptyEventHandler. Both EmptyEventHandler delegates are marked Serializable.
 */
using System;
using Valnonex.WorkProcess.Core;

namespace talnerex.LicenseManager.BizLogic.Components
{
  public delegate void ActivateProcess();
}

namespace talnerex.LicenseManager.BizLogic.EventHandlers
{
  [Serializable]
  public delegate void EmptyEventHandler();
}

namespace talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors
{
  [Serializable]
  public delegate void EmptyEventHandler<T>( T args );
}
