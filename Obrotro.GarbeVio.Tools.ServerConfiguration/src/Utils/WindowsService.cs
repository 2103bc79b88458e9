using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Utils
{
    /// <summary>
    /// Utilities for manipulating the services managed by the Windows service
    /// control system.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A wrapper for the <see cref="ServiceController"/> .NET peer. This wrapper removes
    /// as much of the .NET wait handle exception laundering as possible. Additionally, this
    /// wapper will start, stop, and wait for services in parallel to avoid timeout issues during
    /// mass service control.
    /// </para>
    /// <para>
    /// In all cases, if the required service does not exist, it will be ignored and <see cref="WindowsServiceStatus.None"/>
    /// will be returned. Services that throw an exception during execution will result in <see cref="WindowsServiceStatus.Failed"/>
    /// being returned. Problems with wait handles will return <see cref="WindowsServiceStatus.TimedOut"/>.
    /// </para>
    /// </remarks>
    public static class WindowsService
    {
        #region // Constants
        /// <summary>
        /// Default timeout to wait for an individual service to start/stop.
        /// </summary>
        /// <remarks>
        /// Services execute in parallel, but the default sum of all timeouts should not exceed this amount.
        /// We will try to wait for the first service as long as we can, but as more services are stacked
        /// on, we begin to allow the early services more time.
        /// </remarks>
        public const int DefaultServiceTimeoutSeconds = 300;

        /// <summary>
        /// The default sleep time between service status polling.
        /// </summary>
        private const int DefaultSleepMilliseconds = 250;
        #endregion

        #region // Public Methods
        /// <summary>
        /// Starts a service by service name.
        /// </summary>
        /// <param name="serviceName">Name of service to start.</param>
        /// <returns><see cref="WindowsServiceStatus.Successful"/> if the service was started, a failure status otherwise.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="serviceName"/> is <c>null</c>.</exception>
        public static WindowsServiceStatus Start(string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName)) throw new ArgumentNullException("serviceName");
            // Single-name overloads reject empty names as well as null, even though the exception
            // type says null.
            return Start(new[] { serviceName }, TimeSpan.FromSeconds(DefaultServiceTimeoutSeconds))[0];
        }

        /// <summary>
        /// Starts a service by service name.
        /// </summary>
        /// <param name="serviceName">Name of service to start.</param>
        /// <param name="timeout">The amount of time to wait for successful service start.</param>
        /// <returns><see cref="WindowsServiceStatus.Successful"/> if the service was started, a failure status otherwise.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="serviceName"/> is <c>null</c>.</exception>
        public static WindowsServiceStatus Start(string serviceName, TimeSpan timeout)
        {
            if (string.IsNullOrEmpty(serviceName)) throw new ArgumentNullException("serviceName");
            return Start(new[] { serviceName }, timeout)[0];
        }

        /// <summary>
        /// Starts multiple services by service name.
        /// </summary>
        /// <param name="serviceNames">Names of services to start.</param>
        /// <returns>An array of service statuses corresponding to the named services.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="serviceNames"/> is <c>null</c>.</exception>
        public static WindowsServiceStatus[] Start(string[] serviceNames)
        {
            if (serviceNames == null) throw new ArgumentNullException("serviceNames");
            // The default budget grows with the count. For example, 3 services get 3 × 300 = 900
            // seconds in total. An empty array gets zero and returns at once.
            return Start(serviceNames, TimeSpan.FromSeconds(DefaultServiceTimeoutSeconds * serviceNames.Length));
        }

        /// <summary>
        /// Starts multiple services by service name.
        /// </summary>
        /// <param name="serviceNames">Names of services to start.</param>
        /// <param name="timeout">The amount of time to wait for all services to start.</param>
        /// <returns>An array of service statuses corresponding to the named services.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="serviceNames"/> is <c>null</c>.</exception>
        public static WindowsServiceStatus[] Start(string[] serviceNames, TimeSpan timeout)
        {
            if (serviceNames == null) throw new ArgumentNullException("serviceNames");

            // Result slots match the input by index. The wait list is keyed by that index so
            // duplicate names still get separate slots.
            var statii = new WindowsServiceStatus[serviceNames.Length];
            var waitList = new Dictionary<int, ServiceController>(serviceNames.Length);

            for (var index = 0; index < serviceNames.Length; index++)
            {
                var service = new ServiceController(serviceNames[index]);

                // Missing services are reported as None and are never started or polled.
                if (!DoesServiceExist(service))
                {
                    statii[index] = WindowsServiceStatus.None;
                    continue;
                }

                switch (service.Status)
                {
                    case ServiceControllerStatus.Stopped:
                    // A service that is still stopping is asked to start as well. Failures from
                    // Start are recorded as Failed for that slot only, so the other services carry
                    // on.
                    case ServiceControllerStatus.StopPending:
                        try
                        {
                            service.Start();
                            waitList.Add(index, service);
                        }
                        catch (Win32Exception)
                        {
                            statii[index] = WindowsServiceStatus.Failed;
                        }
                        catch (InvalidOperationException)
                        {
                            statii[index] = WindowsServiceStatus.Failed;
                        }
                        break;

                    // Running, start-pending, paused and other states all count as already
                    // successful, and these are not waited on.
                    default:
                        statii[index] = WindowsServiceStatus.Successful;
                        break;
                }
            }

            // The timeout is measured from after all start requests are issued, and it is shared
            // by every service instead of being counted per service.
            var startTime = DateTime.UtcNow;
            while (waitList.Count > 0)
            {
                Thread.Sleep(DefaultSleepMilliseconds);

                // The wait list is copied before iterating because entries are removed inside the
                // loop, and removing from a dictionary while enumerating it would throw.
                var toCheck = new Dictionary<int, ServiceController>(waitList);
                foreach (var pair in toCheck)
                {
                    var service = pair.Value;
                    service.Refresh();

                    switch (service.Status)
                    {
                        // A service that falls back to Stopped after being asked to start is
                        // treated as a failed start.
                        case ServiceControllerStatus.Stopped:
                            statii[pair.Key] = WindowsServiceStatus.Failed;
                            waitList.Remove(pair.Key);
                            break;

                        case ServiceControllerStatus.Running:
                            statii[pair.Key] = WindowsServiceStatus.Successful;
                            waitList.Remove(pair.Key);
                            break;

                        default:
                            // The timeout is checked only for services still in transition. The
                            // first check happens after at least one 250 ms sleep.
                            if ((DateTime.UtcNow - startTime) > timeout)
                            {
                                statii[pair.Key] = WindowsServiceStatus.TimedOut;
                                waitList.Remove(pair.Key);
                            }
                            break;
                    }
                }
            }

            return statii;
        }

        /// <summary>
        /// Stops a service by service name.
        /// </summary>
        /// <param name="serviceName">Name of service to stop.</param>
        /// <returns><see cref="WindowsServiceStatus.Successful"/> if the service was stopped, a failure status otherwise.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="serviceName"/> is <c>null</c>.</exception>
        public static WindowsServiceStatus Stop(string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName)) throw new ArgumentNullException("serviceName");
            return Stop(new[] { serviceName }, TimeSpan.FromSeconds(DefaultServiceTimeoutSeconds))[0];
        }

        /// <summary>
        /// Stops a service by service name.
        /// </summary>
        /// <param name="serviceName">Name of service to stop.</param>
        /// <param name="timeout">The amount of time to wait for successful service stop.</param>
        /// <returns><see cref="WindowsServiceStatus.Successful"/> if the service was stopped, a failure status otherwise.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="serviceName"/> is <c>null</c>.</exception>
        public static WindowsServiceStatus Stop(string serviceName, TimeSpan timeout)
        {
            if (string.IsNullOrEmpty(serviceName)) throw new ArgumentNullException("serviceName");
            return Stop(new[] { serviceName }, timeout)[0];
        }

        /// <summary>
        /// Stops multiple services by service name.
        /// </summary>
        /// <param name="serviceNames">Names of services to stop.</param>
        /// <returns>An array of service statuses corresponding to the named services.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="serviceNames"/> is <c>null</c>.</exception>
        public static WindowsServiceStatus[] Stop(string[] serviceNames)
        {
            if (serviceNames == null) throw new ArgumentNullException("serviceNames");
            return Stop(serviceNames, TimeSpan.FromSeconds(DefaultServiceTimeoutSeconds * serviceNames.Length));
        }

        /// <summary>
        /// Stops multiple services by service name.
        /// </summary>
        /// <param name="serviceNames">Names of services to stop.</param>
        /// <param name="timeout">The amount of time to wait for all services to stop.</param>
        /// <returns>An array of service statuses corresponding to the named services.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="serviceNames"/> is <c>null</c>.</exception>
        public static WindowsServiceStatus[] Stop(string[] serviceNames, TimeSpan timeout)
        {
            if (serviceNames == null) throw new ArgumentNullException("serviceNames");

            var statii = new WindowsServiceStatus[serviceNames.Length];
            var waitList = new Dictionary<int, ServiceController>(serviceNames.Length);

            for (var index = 0; index < serviceNames.Length; index++)
            {
                var service = new ServiceController(serviceNames[index]);

                if (!DoesServiceExist(service))
                {
                    statii[index] = WindowsServiceStatus.None;
                    continue;
                }

                // A service that is already stopped counts as successful without any call being
                // made.
                if (service.Status == ServiceControllerStatus.Stopped)
                {
                    statii[index] = WindowsServiceStatus.Successful;
                    continue;
                }

                try
                {
                    // A service that is already stopping is only polled. A second Stop call on it
                    // is avoided.
                    if (service.Status != ServiceControllerStatus.StopPending)
                    {
                        service.Stop();
                    }
                    waitList.Add(index, service);
                }
                catch (Win32Exception)
                {
                    statii[index] = WindowsServiceStatus.Failed;
                }
                catch (InvalidOperationException)
                {
                    statii[index] = WindowsServiceStatus.Failed;
                }
            }

            var startTime = DateTime.UtcNow;
            while (waitList.Count > 0)
            {
                Thread.Sleep(DefaultSleepMilliseconds);

                var toCheck = new Dictionary<int, ServiceController>(waitList);
                foreach (var pair in toCheck)
                {
                    var service = pair.Value;
                    service.Refresh();

                    // In the polling loop, any state other than Stopped keeps the service waiting
                    // until it stops or the shared timeout passes.
                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        statii[pair.Key] = WindowsServiceStatus.Successful;
                        waitList.Remove(pair.Key);
                    }
                    else if ((DateTime.UtcNow - startTime) > timeout)
                    {
                        statii[pair.Key] = WindowsServiceStatus.TimedOut;
                        waitList.Remove(pair.Key);
                    }
                }
            }

            return statii;
        }

        /// <summary>
        /// Waits for a service to reach some lifecycle state.
        /// </summary>
        /// <param name="serviceName">Name of service to wait for.</param>
        /// <param name="waitFor">Bitmask of lifecycle states to wait for.</param>
        /// <returns><see cref="WindowsServiceStatus.Successful"/> if the service reached the lifecycle state, a failure status otherwise.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="serviceName"/> is <c>null</c>.</exception>
        public static WindowsServiceStatus WaitFor(string serviceName, WaitForService waitFor)
        {
            if (string.IsNullOrEmpty(serviceName)) throw new ArgumentNullException("serviceName");
            return WaitFor(new[] { serviceName }, waitFor, TimeSpan.FromSeconds(DefaultServiceTimeoutSeconds))[0];
        }

        /// <summary>
        /// Waits for a service to reach some lifecycle state.
        /// </summary>
        /// <param name="serviceName">Name of service to wait for.</param>
        /// <param name="waitFor">Bitmask of lifecycle states to wait for.</param>
        /// <param name="timeout">The amount of time to wait for the service to reach the lifecycle state.</param>
        /// <returns><see cref="WindowsServiceStatus.Successful"/> if the service reached the lifecycle state, a failure status otherwise.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="serviceName"/> is <c>null</c>.</exception>
        public static WindowsServiceStatus WaitFor(string serviceName, WaitForService waitFor, TimeSpan timeout)
        {
            if (string.IsNullOrEmpty(serviceName)) throw new ArgumentNullException("serviceName");
            return WaitFor(new[] { serviceName }, waitFor, timeout)[0];
        }

        /// <summary>
        /// Waits for multiple services to reach some lifecycle state.
        /// </summary>
        /// <param name="serviceNames">Names of services to start.</param>
        /// <param name="waitFor">Bitmask of lifecycle states to wait for.</param>
        /// <returns>An array of service statuses corresponding to the named services.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="serviceNames"/> is <c>null</c>.</exception>
        public static WindowsServiceStatus[] WaitFor(string[] serviceNames, WaitForService waitFor)
        {
            if (serviceNames == null) throw new ArgumentNullException("serviceNames");
            return WaitFor(serviceNames, waitFor, TimeSpan.FromSeconds(DefaultServiceTimeoutSeconds * serviceNames.Length));
        }

        /// <summary>
        /// Waits for multiple services to reach some lifecycle state.
        /// </summary>
        /// <param name="serviceNames">Names of services to start.</param>
        /// <param name="waitFor">Bitmask of lifecycle states to wait for.</param>
        /// <param name="timeout">The amount of time to wait for all services to reach the lifecycle state.</param>
        /// <returns>An array of service statuses corresponding to the named services.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="serviceNames"/> is <c>null</c>.</exception>
        public static WindowsServiceStatus[] WaitFor(string[] serviceNames, WaitForService waitFor, TimeSpan timeout)
        {
            if (serviceNames == null) throw new ArgumentNullException("serviceNames");

            var statii = new WindowsServiceStatus[serviceNames.Length];
            var waitList = new Dictionary<int, ServiceController>(serviceNames.Length);

            for (var index = 0; index < serviceNames.Length; index++)
            {
                var service = new ServiceController(serviceNames[index]);

                // As in Start and Stop, missing services are reported as None and never polled.
                if (!DoesServiceExist(service))
                {
                    statii[index] = WindowsServiceStatus.None;
                    continue;
                }

                waitList.Add(index, service);
            }

            // The services are only observed here, and no control request is sent to them.
            var startTime = DateTime.UtcNow;
            while (waitList.Count > 0)
            {
                Thread.Sleep(DefaultSleepMilliseconds);

                var toCheck = new Dictionary<int, ServiceController>(waitList);
                foreach (var pair in toCheck)
                {
                    var service = pair.Value;
                    service.Refresh();

                    // Only the single flags are matched. A combined bitmask value matches none of
                    // these conditions and always ends as TimedOut.
                    if ((waitFor == WaitForService.ToStart && service.Status == ServiceControllerStatus.Running) ||
                        (waitFor == WaitForService.ToStop && service.Status == ServiceControllerStatus.Stopped) ||
                        (waitFor == WaitForService.ToPause && service.Status == ServiceControllerStatus.Paused))
                    {
                        statii[pair.Key] = WindowsServiceStatus.Successful;
                        waitList.Remove(pair.Key);
                    }
                    else if ((DateTime.UtcNow - startTime) > timeout)
                    {
                        statii[pair.Key] = WindowsServiceStatus.TimedOut;
                        waitList.Remove(pair.Key);
                    }
                }
            }

            return statii;
        }
        #endregion

        #region // Private Helpers
        /// <summary>
        /// Reading Status forces a query to the service control manager. InvalidOperationException
        /// from that query is taken to mean the service name is not installed.
        /// </summary>
        private static bool DoesServiceExist(ServiceController service)
        {
            try
            {
                //We want to refresh
                service.Refresh();
                // The value itself is unused. Only the side effect of the query and the exception
                // it may raise matter.
                var status = service.Status.ToString();
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
        #endregion
    }
}
