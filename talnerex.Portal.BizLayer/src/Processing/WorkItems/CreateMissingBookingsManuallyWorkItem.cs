/*
 * Serializable work item that carries a set of missing bookings and creates them through
 * ServiceBooking.CreateMissingBookings when the work runs.
 */
using System;
using Valnonex.WorkProcess.Core.Persistance;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.Portal.BizLayer.Components;

namespace talnerex.Portal.BizLayer.Processing.WorkItems
{
    [Serializable]
    public class CreateMissingBookingsManuallyWorkItem : ObjectWorkItem
    {
        private MissingBookingInfo[] _missingBookings;

        #region Construction

        /// <summary>
        /// Leaves MissingBookings null; it must be set before PerformWork, or that run does
        /// nothing.
        /// </summary>
        public CreateMissingBookingsManuallyWorkItem()
        {
        }

        public CreateMissingBookingsManuallyWorkItem(MissingBookingInfo[] missingBookings)
        {
            _missingBookings = missingBookings;
        }

        #endregion

        #region Properties

        public MissingBookingInfo[] MissingBookings
        {
            get { return _missingBookings; }
            set { _missingBookings = value; }
        }

        #endregion

        #region Overrides

        protected override void PerformWork()
        {
            // A null array is skipped; an empty array is passed on.
            if (MissingBookings != null)
            {
                ServiceBooking.CreateMissingBookings(MissingBookings);
            }
        }

        #endregion
    }
}
