using System;
using System.Data; // DB functions
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Security.Principal;
using Valnonex.Contracts.Platform;
using Valnonex.DataLayer.Contracts;
using Valnonex.DataLayer.Contracts.Exceptions;
using talnerex.SPS.DataLayer.CallElevation;
using Valnonex.DataLayer.Common.Infrastructure;
using Valnonex.Extensions;
using talnerex.SPS.DataLayer.Contracts;
using talnerex.SPS.DataLayer.Factory;
using talnerex.SPS.DataLayer.Infrastructure;
using talnerex.SPS.DataLayer.Object;
using Valnonex.Diagnostics;
using talnerex.SPS.DataLayer.Validation;
using System.Collections.Concurrent;
using talnerex.SPS.DataLayer.Exceptions;

namespace talnerex.SPS.DataLayer.Schema
{
    /// <summary>
    /// Carries the key and the affected object for collection change events; either field may be
    /// set independently.
    /// </summary>
    internal class SPSCollectionEventArgs : EventArgs
    {
        internal SPSBase Argument;
        internal Guid Key;

        internal SPSCollectionEventArgs(Guid key, SPSBase argument)
        {
            Argument = argument;
            Key = key;
        }
    }
}
