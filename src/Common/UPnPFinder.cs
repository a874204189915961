using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using DMCStack.Utils;
using UPNPLib;

namespace DMCStack.Common
{
    /// <summary>
    /// Wraps the Windows UPnP device finder and acts as its own callback object. Results arrive on
    /// finder threads and are passed to the caller's delegates on the WPF dispatcher thread.
    /// </summary>
    internal class UPnPFinder : IDisposable, IUPnPDeviceFinderCallback, IUPnPDeviceFinderAddCallbackWithInterface
    {
        public delegate void UPnPDeviceAdded(int lFindData, UPnPDevice pDevice, ref Guid guidInterface);

        public delegate void UPnPDeviceRemoved(int lFindData, string bstrUDN);

        public delegate void UPnPSearchComplete(int lFindData);

        /// <summary>
        /// Passed to SetAddressFamily by Find and FindSync. FindByUDN does not set it.
        /// </summary>
        private const int AddressFamilyIPv4 = 1;

        private readonly ILog logger;
        private IUPnPDeviceFinder deviceFinder;
        private int finderID;
        private UPnPDeviceAdded deviceAddedCallback;
        private UPnPDeviceRemoved deviceRemovedCallback;
        private UPnPSearchComplete searchCompleteCallback;
        private bool disposed;

        /// <summary>
        /// Only this overload replaces the search-complete callback. The other keeps whatever was
        /// set before, which starts as the constructor's no-op.
        /// </summary>
        public void Find(string type, UPnPDeviceAdded deviceAdded, UPnPDeviceRemoved deviceRemoved, UPnPSearchComplete searchComplete)
        {
            searchCompleteCallback = searchComplete;
            Find(type, deviceAdded, deviceRemoved);
        }

        /// <summary>
        /// Each call replaces the stored callbacks and finderID. Only the latest caller's delegates
        /// receive results, and Dispose cancels only the latest search.
        /// </summary>
        public void Find(string type, UPnPDeviceAdded deviceAdded, UPnPDeviceRemoved deviceRemoved)
        {
            deviceAddedCallback = deviceAdded;
            deviceRemovedCallback = deviceRemoved;

            try
            {
                // The finder is created once and reused by all three find methods. Request headers
                // and the address family are applied only at creation, by whichever method creates
                // it first.
                if (deviceFinder == null)
                {
                    deviceFinder = new UPnPDeviceFinderClass();
                    var finderHeaders = (IUPnPHttpHeaderControl)deviceFinder;
                    // Plain substring tests on OSVersion. Any version string containing "XP" or
                    // "VS" gets neither the header nor the address-family setting.
                    if (!UserInfo.OSVersion.Contains("XP") && !UserInfo.OSVersion.Contains("VS"))
                    {
                        finderHeaders.AddRequestHeaders("User-Agent: SmartShareDMC/2.0\r\n");
                        ((IUPnPAddressFamilyControl)deviceFinder).SetAddressFamily(AddressFamilyIPv4);
                    }
                }

                // Passing this as the callback routes results into DeviceAddedWithInterface,
                // DeviceRemoved and SearchComplete.
                finderID = deviceFinder.CreateAsyncFind(type, 0, this);
                deviceFinder.StartAsyncFind(finderID);
            }
            catch (SystemException)
            {
                // On failure the finder is released and cleared so the next call builds a fresh
                // one. The caller receives no error, and its callbacks are never invoked.
                if (deviceFinder != null)
                {
                    Marshal.ReleaseComObject(deviceFinder);
                    deviceFinder = null;
                }
            }
        }

        /// <summary>
        /// Blocks until the finder returns its result. Returns null, not an empty collection, on
        /// failure.
        /// </summary>
        public UPnPDevices FindSync(string type)
        {
            try
            {
                if (deviceFinder == null)
                {
                    deviceFinder = new UPnPDeviceFinderClass();
                    var finderHeaders = (IUPnPHttpHeaderControl)deviceFinder;
                    if (!UserInfo.OSVersion.Contains("XP") && !UserInfo.OSVersion.Contains("VS"))
                    {
                        finderHeaders.AddRequestHeaders("User-Agent: SmartShareDMC/2.0\r\n");
                        ((IUPnPAddressFamilyControl)deviceFinder).SetAddressFamily(AddressFamilyIPv4);
                    }
                }

                return deviceFinder.FindByType(type, 0);
            }
            catch (SystemException)
            {
                if (deviceFinder != null)
                {
                    try
                    {
                        Marshal.ReleaseComObject(deviceFinder);
                        deviceFinder = null;
                    }
                    catch
                    {
                    } // can throw exception if same object is being used in a parallel thread
                }

                return null;
            }
        }


        /// <summary>
        /// Returns null when the lookup throws, after dropping the finder so the next call
        /// recreates it.
        /// </summary>
        public UPnPDevice FindByUDN(string udn)
        {
            try
            {
                if (deviceFinder == null)
                {
                    deviceFinder = new UPnPDeviceFinderClass();
                    var finderHeaders = (IUPnPHttpHeaderControl)deviceFinder;
                    if (!UserInfo.OSVersion.Contains("XP") && !UserInfo.OSVersion.Contains("VS"))
                        finderHeaders.AddRequestHeaders("User-Agent: SmartShareDMC/2.0\r\n");
                }

                return deviceFinder.FindByUDN(udn);
            }
            catch (SystemException)
            {
                if (deviceFinder != null)
                {
                    try
                    {
                        Marshal.ReleaseComObject(deviceFinder);
                        deviceFinder = null;
                    }
                    catch
                    {
                    } // can throw exception if same object is being used in a parallel thread
                }

                return null;
            }
        }


        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cancelling the search and clearing the callbacks happens only on an explicit Dispose,
        /// not from the finalizer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                if (deviceFinder != null)
                {
                    deviceFinder.CancelAsyncFind(finderID);
                }
                deviceAddedCallback = null;
                deviceRemovedCallback = null;
            }

            // Release UPnP device finder object
            try
            {
                if (deviceFinder != null)
                {
                    lock (deviceFinder) { deviceFinder = null; }
                }
            }
            catch
            {
            }
            // Release Interop Object
            if (deviceFinder != null)
            {
                Marshal.ReleaseComObject(deviceFinder);
            }
            deviceFinder = null;

            disposed = true;
        }

        ~UPnPFinder()
        {
            Dispose(false);
        }

        #endregion

        #region IUPnPDeviceFinderCallback members

        /// <summary>
        /// This method leaves additions unprocessed; they are handled through
        /// DeviceAddedWithInterface.
        /// </summary>
        public void DeviceAdded(int lFindData, UPnPDevice pDevice)
        {
            // Do nothing
        }

        #endregion

        #region IUPnPDeviceFinderAddCallbackWithInterface members

        /// <summary>
        /// On the dispatcher thread this calls the caller's delegate directly. Otherwise it
        /// re-posts DeviceAddedWithInterface, which comes back here on the dispatcher thread. The
        /// Guid is boxed into the argument array, so the delegate's ref parameter writes back only
        /// to that copy.
        /// </summary>
        private void ProcessDeviceAdded(int lFindData, UPnPDevice pDevice, Guid pguidInterface)
        {
            if (Application.Current != null)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    deviceAddedCallback(lFindData, pDevice, ref pguidInterface);
                }
                else
                {
                    // Callback is not on application thread, invoke onto appropriate thread.
                    // BeginInvoke is used so that the request is posted onto the app threads
                    // message queue & this thread can move on to process more result data.
                    // Invoke, would block this thread until the app thread processes the request.
                    Application.Current.Dispatcher.BeginInvoke(
                            new UPnPDeviceAdded(DeviceAddedWithInterface),
                            DispatcherPriority.Normal,
                            new object[] { lFindData, pDevice, pguidInterface });
                }
            }
            else
            {
                // This code is mainly for testing purpose, of instantiating this class
                // without a WPF application
                logger.Log(LogLevel.CRITICAL, "Not a Wpf application ?. Discovery failed.");
            }
        }

        /// <summary>
        /// Catches everything so that a failing device or handler does not propagate back into the
        /// UPnP finder's callback thread.
        /// </summary>
        public void DeviceAddedWithInterface(int lFindData, UPnPDevice pDevice, ref Guid pguidInterface)
        {
            try
            {
                ProcessDeviceAdded(lFindData, pDevice, pguidInterface);
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.CRITICAL, "Failed to process discovered device. Rougue device?", ex);
            }
        }

        /// <summary>
        /// Only this path checks the callback for null. The added and complete paths rely on the
        /// constructor's no-op delegates.
        /// </summary>
        private void ProcessDeviceRemoved(int lFindData, string bstrUDN)
        {
            // Invoke device removed callback on wpf application's main thread.
            if (Application.Current != null)
            {
                try
                {
                    if (Application.Current.Dispatcher.CheckAccess())
                    {
                        if(deviceRemovedCallback != null)
                            deviceRemovedCallback(lFindData, bstrUDN);
                    }
                    else
                    {
                        // Callback is not on application thread, invoke onto appropriate thread.
                        // BeginInvoke is used so that the request is posted onto the app threads
                        // message queue & this thread can move on to process more result data.
                        // Invoke, would block this thread until the app thread processes the request.
                        Application.Current.Dispatcher.BeginInvoke(
                            new UPnPDeviceRemoved(DeviceRemoved),
                            DispatcherPriority.Normal,
                            new object[] { lFindData, bstrUDN });
                    }
                }
                catch(InvalidOperationException) // This exception can occur if the dispatcher throws is 
                                                 // invoked before the application has a chance to initiate.
                {
                    Application.Current.Dispatcher.BeginInvoke(
                        new UPnPDeviceRemoved(DeviceRemoved),
                        DispatcherPriority.Normal,
                        new object[] { lFindData, bstrUDN });
                }
            }
            else
            {
                // This code is mainly for testing purpose of instantiating this class
                // without a WPF application
                logger.Log(LogLevel.CRITICAL, "Not a Wpf application ?. Discover failed.");
            }
        }

        public void DeviceRemoved(int lFindData, string bstrUDN)
        {
            ProcessDeviceRemoved(lFindData, bstrUDN);
        }

        /// <summary>
        /// The log line is written on every pass. A completion that arrives off the dispatcher
        /// thread is therefore logged twice: once here and once when the re-posted call runs.
        /// </summary>
        public void SearchComplete(int lFindData)
        {
            logger.Log(LogLevel.DEBUG, "UPnP Search complete", lFindData);

            // Invoke search complete callback on wpf application's main thread.
            if (Application.Current != null)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    searchCompleteCallback(lFindData);
                }
                else
                {
                    // Callback is not on application thread, invoke onto appropriate thread.
                    // BeginInvoke is used so that the request is posted onto the app threads
                    // message queue & this thread can move on to process more result data.
                    // Invoke, would block this thread until the app thread processes the request.
                    Application.Current.Dispatcher.BeginInvoke(
                        new UPnPSearchComplete(SearchComplete),
                        DispatcherPriority.Normal,
                        new object[] { lFindData });
                }
            }
            else
            {
                // This code is mainly for testing purpose of instantiating this class
                // without a WPF application
                logger.Log(LogLevel.CRITICAL, "Not a Wpf application ?. Callback failed.");
            }
        }

        #endregion

        /// <summary>
        /// No-op delegates let the callbacks fire before Find has been called without a null check.
        /// </summary>
        public  UPnPFinder()
        {
            deviceRemovedCallback = delegate{};
            deviceAddedCallback = delegate { };
            searchCompleteCallback = delegate { };
            logger = FileLogger.Instance;
        }

    }
}
