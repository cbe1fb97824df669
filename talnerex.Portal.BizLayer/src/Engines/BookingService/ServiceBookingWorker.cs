/*
 * Engine worker that runs the automatic creation of missing bookings and also serves
 * IServiceBooking calls. ActivateCore calls DetectMissingBookings under the engine culture. A
 * static flag guards the run, so an activation that arrives while one is running only logs a
 * warning. The four IServiceBooking methods forward unchanged to the implementation resolved from
 * the service locator.
 */
using Valnonex.Engines;
using Valnonex.Engines.Contracts.DataContracts;
using Valnonex.Hosting.Contracts.DependencyResolver;
using System.Collections.Generic;
using talnerex.Portal.BizLayer.Components;
using talnerex.Portal.BizLayer.Components.DetectDemand;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.Portal.ServiceContracts;

namespace talnerex.Portal.BizLayer.Engines.BookingService
{
    /// <summary>
    /// Auto creation missing booking Engine Worker
    /// </summary>
    class ServiceBookingWorker: SingletonWorkerEngine<DTO>, IServiceBooking
    {
        /// <summary>
        /// Static, so every worker instance shares the flag; it is reset in a finally block so a
        /// failed run does not block later activations.
        /// </summary>
        private static bool _isExecuting;

        /// <summary>
        /// Resolved when the worker is constructed; the automatic run does not use it, only the
        /// forwarding methods below do.
        /// </summary>
        private readonly IServiceBooking _demandDetectComponent = ServiceLocator.Current.GetInstance<IServiceBooking>();

        protected override void ActivateCore(DTO activationParms)
        {
            DetectMissingBookings.Log.Info("Booking Service Engine: Starting automatic creation of missing bookings.");

            if (!_isExecuting)
            {
                try
                {
                    _isExecuting = true;

                    // Runs the creation under the engine's culture until the block ends.
                    using (new ImpersonateEngineCulture())
                    {
                        DetectMissingBookings.AutomaticCreateMissingBooking();
                    }
                }
                finally
                {
                    _isExecuting = false;
                }
            }
            else
            {
                DetectMissingBookings.Log.Warning("Booking Service Engine: Engine is not processed as the previous engine activation has not finished yet.");
            }

            DetectMissingBookings.Log.Info("Booking Service Engine: Automatic creation of missing bookings is finished.");
        }

        public MissingBookingInfo[] ManuallyDetectMissingBookingsForService(System.Guid serviceId)
        {
            return _demandDetectComponent.ManuallyDetectMissingBookingsForService(serviceId);
        }

        public System.Guid[] CreateMissingBookings(MissingBookingInfo[] missingBookings)
        {
            return _demandDetectComponent.CreateMissingBookings(missingBookings);
        }

        public IEnumerable<System.Guid> CreateEnumerableMissingBookings(MissingBookingInfo[] missingBookings)
        {
            return _demandDetectComponent.CreateEnumerableMissingBookings(missingBookings);
        }

        public void CreateMissingBookingsManually(MissingBookingInfo[] missingBookings)
        {
            _demandDetectComponent.CreateMissingBookingsManually(missingBookings);
        }
    }
}
