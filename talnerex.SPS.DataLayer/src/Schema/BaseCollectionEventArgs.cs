/*
 * Delegate for collection events, called with a source object and an SPSCollectionEventArgs.
 */
using System;

namespace talnerex.SPS.DataLayer.Schema
{
  internal delegate void BaseCollectionEventHandler(Object source, SPSCollectionEventArgs spsBase);
}
