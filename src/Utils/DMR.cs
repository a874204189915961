/*
 * Holds the description of one media renderer: names, identifier, sharing flag, icon names, MAC,
 * model and IP address, all as plain get/set properties with no checks. DMRHelper.GetRendererItems
 * fills instances from the saved renderer list, and ToString yields the nickname, so anything that
 * shows the object as text shows that name.
 */
namespace DMCStack.Utils
{
    public class DMR
    {
        private string nickName;
        private string deviceName;
        private string uID;
        private bool sharingStatus;
        private string activeIconName;
        private string defaultIconName;
        private string macAddress;
        private string modelName;
        private string ipAddress;

        /// <summary>
        /// Leaves every string null and SharingStatus false; callers set the properties afterwards.
        /// </summary>
        public DMR()
        {

        }

        /// <summary>
        /// Arguments map in order to nickname, device name, UID, sharing flag, active icon, default
        /// icon, MAC, model name and IP; nothing is checked, so null or empty values are kept as
        /// given.
        /// </summary>
        public DMR(string name, string deName, string uid, bool sharStatus, string aIcon, string dIcon, string mac, string mName, string ipAddress)
        {
            nickName = name;
            deviceName = deName;
            uID = uid;
            sharingStatus = sharStatus;
            activeIconName = aIcon;
            defaultIconName = dIcon;
            macAddress = mac;
            modelName = mName;
            IpAddress = ipAddress;

        }

        public string NickName
        {
            get { return nickName; }
            set { nickName = value; }
        }

        public string DeviceName
        {
            get { return deviceName; }
            set { deviceName = value; }
        }

        public string UID
        {
            get { return uID; }
            set { uID = value; }
        }

        public bool SharingStatus
        {
            get { return sharingStatus; }
            set { sharingStatus = value; }
        }

        public string ActiveIconName
        {
            get { return activeIconName; }
            set { activeIconName = value; }
        }

        public string DefaultIconName
        {
            get { return defaultIconName; }
            set { defaultIconName = value; }
        }

        public string MacAddress
        {
            get { return macAddress; }
            set { macAddress = value; }
        }

        public string ModelName
        {
            get { return modelName; }
            set { modelName = value; }
        }

        public string IpAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }

        /// <summary>
        /// Returns null when NickName was never set.
        /// </summary>
        public override string ToString()
        {
            return NickName;
        }
    }
}
