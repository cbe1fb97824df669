/*
 * Flags of version review states; bits 1, 2 and 4 can be combined.
 */
using System;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [Flags]
    public enum ComponentVersionState
    {
        UnderRework = 1,
        InReview = 2,
        ReadyForPublish = 4
    }
}
