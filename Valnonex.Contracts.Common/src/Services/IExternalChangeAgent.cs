/*
 * Names a source type and accepts handler callbacks registered through RegisterHandler.
 */
using System;

namespace Valnonex.Contracts.Common.Services
{
    public interface IExternalChangeAgent
    {
        string SourceType { get; }

        void RegisterHandler(Action action);
    }
}
