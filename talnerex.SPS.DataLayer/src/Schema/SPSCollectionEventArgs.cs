/*
 * Holds the event data for a collection change: a Guid key and an SPSBase argument. The internal
 * constructor sets both as plain fields.
 */
using System;
using System.Data; // DB functions
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Security.Principal;
using Valnonex.Contracts.Platform;
using System.Collections.Concurrent;

namespace talnerex.SPS.DataLayer.Schema
{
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
