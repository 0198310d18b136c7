/*
 * Reads and changes Windows service state through ServiceController, waiting a fixed timeout for
 * each start or stop to take effect. StartStopService calls Start or Stop only when the service is
 * not already in the wanted state. StopAllCdbServices applies it in stop mode to each row of the
 * service table, in table order. Stopping ignores an InvalidOperationException, while starting
 * turns it into a localized error that names the service.
 */
using System;
using System.ServiceProcess;

namespace Melvitia.Setup.Common
{
    public enum ServiceControlEnum
    {
        Start, Stop
    }

    public enum ServiceBaseState
    {
        Running,
        Stopped,
        Other
    }

    public static class ServiceHelper
    {
        /// <summary>
        /// The four services the setup configures; the SQL Server instance is not among them.
        /// </summary>
        private static readonly string[,] CdbServices =
        {
            { "dldbsoapsrv", "Datalogger database SOAP server service" },
            { "DataLinkSvc", "DataLink Service" },
            { "DldbAlarmNotifierService", "DldbAlarmNotifierService" },
            { "cdbwebviewer", "CdbWebViewerService" },
        };

        /// <summary>
        /// One limit for both starts and stops: WaitForStatus gives up after 60 seconds.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        public static ServiceBaseState GetServiceState(string name)
        {
            using (var sc = new ServiceController(name))
            {
                // Pending, paused and other transitional statuses all map to Other, so a service
                // that is still starting does not count as Running.
                switch (sc.Status)
                {
                    case ServiceControllerStatus.Running: return ServiceBaseState.Running;
                    case ServiceControllerStatus.Stopped: return ServiceBaseState.Stopped;
                    default: return ServiceBaseState.Other;
                }
            }
        }

        /// <summary>
        /// Starts or stops a service and waits for it; a service that is not installed has
        /// nothing to stop.
        /// </summary>
        public static void StartStopService(string name, string friendlyName, ServiceControlEnum control)
        {
            using (var sc = new ServiceController(name))
            {
                try
                {
                    if (control == ServiceControlEnum.Stop)
                    {
                        if (sc.Status != ServiceControllerStatus.Stopped)
                        {
                            sc.Stop();
                            sc.WaitForStatus(ServiceControllerStatus.Stopped, Timeout);
                        }
                    }
                    else if (sc.Status != ServiceControllerStatus.Running)
                    {
                        sc.Start();
                        sc.WaitForStatus(ServiceControllerStatus.Running, Timeout);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    // The friendly name goes into the message, and the original exception is kept
                    // as the inner exception.
                    if (control == ServiceControlEnum.Start)
                        throw new Exception(string.Format(LocalStr.FMT_CannotobtainservicestateX1, friendlyName + ": " + ex.Message), ex);
                }
            }
        }

        public static void StopAllCdbServices()
        {
            // GetLength(0) counts rows; column 0 is the service name and column 1 the friendly
            // name.
            for (int i = 0; i < CdbServices.GetLength(0); i++)
                StartStopService(CdbServices[i, 0], CdbServices[i, 1], ServiceControlEnum.Stop);
        }
    }
}
