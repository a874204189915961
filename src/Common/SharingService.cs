/*
 * Controls media library sharing settings through the "Interop.WMLSS" assembly, which is loaded by
 * name at construction and used only through reflection. Each call looks up the same class by
 * name, creates a fresh instance, and then reads, sets or invokes one member on it, so no instance
 * is kept between calls. Failures are logged at CRITICAL level. The constructor,
 * ShowMediaControlPanel and both library name methods then rethrow them as ApplicationException,
 * while SetSharing, SharingToDevice and GetSharing swallow them. SetSharing relies on GetSharing
 * to confirm the new state.
 */
using System;
using System.Reflection;
using DMCStack.Utils;

namespace DMCStack.Common
{
    public class SharingService
    {
        /// <summary>
        /// Set only in the constructor, which throws if loading fails, so any existing instance
        /// holds the loaded assembly.
        /// </summary>
        private readonly Assembly assembly;
        private readonly ILog logger = FileLogger.Instance;

        public SharingService()
        {
            try
            {
                assembly = Assembly.Load("Interop.WMLSS");
            }
            catch (System.IO.FileNotFoundException ex)
            {
                logger.Log(LogLevel.CRITICAL, "Failed to find Interop.WMLSS.dll.", ex);
                throw new ApplicationException("Failed to find Interop.WMLSS.dll.", ex);
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.CRITICAL, "Failed to get current media sharing state.", ex);
                throw new ApplicationException("Failed to get current media sharing state.", ex);
            }
        }


        public void ShowMediaControlPanel()
        {
            try
            {
                if (assembly != null)
                {
                    Type wmlssClassType = assembly.GetType("WMLSS.WindowsMediaLibrarySharingServicesClass");
                    object wmlssClassObject = assembly.CreateInstance(wmlssClassType.FullName);
                    // The member is invoked with a one-element argument array whose single element
                    // is null.
                    wmlssClassType.InvokeMember("showShareMediaCPL", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, wmlssClassObject, new object[1]);
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.CRITICAL, "Failed to show media control panel.", ex);
                throw new ApplicationException("Failed to show media control panel.", ex);
            }
            
        }


        public void SetSharing(bool value)
        {
            try
            {
                // Sets the home sharing state and the allow-all-devices flag to the same value, in
                // that order.
                if (assembly != null)
                {
                    Type wmlssClassType = assembly.GetType("WMLSS.WindowsMediaLibrarySharingServicesClass");
                    object wmlssClassObject = assembly.CreateInstance(wmlssClassType.FullName);
                    wmlssClassType.InvokeMember("userHomeMediaSharingState", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, wmlssClassObject, new object[] { value });
                    wmlssClassType.InvokeMember("allowSharingToAllDevices", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, wmlssClassObject, new object[] { value });
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.CRITICAL, "Failed to set media sharing.", ex);
            }

            // Reads the state back and, if it still differs, opens the control panel so the user
            // can change it by hand. Because GetSharing returns false on a network that is not
            // private, SetSharing(true) on such a network always opens the panel.
            if (GetSharing() != value)
                ShowMediaControlPanel();
        }
        
        //Method to Set Allow Sharing to Individual Device By Mac Address
        public void SharingToDevice(string MacAddress , bool flag)
        {
            try
            {
                if (assembly != null)
                {
                    Type wmlssClassType = assembly.GetType("WMLSS.WindowsMediaLibrarySharingServicesClass");
                    object wmlssClassObject = assembly.CreateInstance(wmlssClassType.FullName);
                    // The MAC address string and flag are passed unchanged as the two method
                    // arguments.
                    wmlssClassType.InvokeMember("setAuthorizationState", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, wmlssClassObject, new object[] { MacAddress, flag });
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.CRITICAL, "SharingToDevice failed.", ex);
            }

        }
        /// <summary>
        /// Returns false without touching the assembly when the network is not private, and also
        /// when the read fails.
        /// </summary>
        public bool GetSharing()
        {
            // there's no point to get sharing state unless library is private - P.S. this hits DMP-2993
            if (!NetworkTypeHelper.IsNetworkPrivate())
                return false;
                
            try
            {
                if (assembly != null)
                {
                    Type wmlssClassType = assembly.GetType("WMLSS.WindowsMediaLibrarySharingServicesClass");
                    object wmlssClassObject = assembly.CreateInstance(wmlssClassType.FullName);
                    return (bool)wmlssClassType.InvokeMember("userHomeMediaSharingState", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty, null, wmlssClassObject, null);
                }
                
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.CRITICAL, "Failed to get current media sharing state.", ex);
            }
        

            return false;
        }

        public string GetLibraryName()
        {
            try
            {
                if (assembly != null)
                {
                    Type wmlssClassType = assembly.GetType("WMLSS.WindowsMediaLibrarySharingServicesClass");
                    object wmlssClassObject = assembly.CreateInstance(wmlssClassType.FullName);
                    return (string)wmlssClassType.InvokeMember("userHomeMediaSharingLibraryName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty, null, wmlssClassObject, null);
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.CRITICAL, "Failed to get current media library name.", ex);
                throw new ApplicationException("Failed to get current media library name.", ex);
            }

            // Reached only when the assembly is null, because read failures throw instead.
            return "Unknown";
        }

        public void SetLibraryName(string name)
        {
            try
            {
                if (assembly != null)
                {
                    Type wmlssClassType = assembly.GetType("WMLSS.WindowsMediaLibrarySharingServicesClass");
                    object wmlssClassObject = assembly.CreateInstance(wmlssClassType.FullName);
                    wmlssClassType.InvokeMember("userHomeMediaSharingLibraryName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, wmlssClassObject, new object[] {name});
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.CRITICAL, "Failed to set current media library name.", ex);
                throw new ApplicationException("Failed to set current media library name.", ex);
            }
        }
    }
}
