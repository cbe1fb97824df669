/*
 * Engine controller for the automatic creation of missing bookings: it names ServiceBookingWorker
 * as its worker and initializes the service framework in InitializeEngine.
 */
using Valnonex.Common;
using Valnonex.Engines;
using Valnonex.Engines.Contracts.DataContracts;
using System;
using talnerex.SPS.Contracts.Portal.ServiceContracts;

namespace talnerex.Portal.BizLayer.Engines.BookingService
{
    /// <summary>
    /// Auto creation missing booking Engine Controller
    /// </summary>
    public class Controler : EngineController
    {
        protected override Type WorkerType
        {
            get
            {
                return typeof (ServiceBookingWorker);
            }
        }

        protected override void InitializeEngine()
        {
            talnerex.SPS.BizLayer.Engines.BusinessInitializer.IniServiceFramework();
        }
    }
}
