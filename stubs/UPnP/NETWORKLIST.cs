// Stand-in for the Windows Network List Manager (NETWORKLIST): one network per connected
// interface of this machine. The category is the user's choice on Windows; here it is the
// NLM_NETWORK_CATEGORY environment variable (PUBLIC, PRIVATE or DOMAIN_AUTHENTICATED), PRIVATE
// when unset.
using System;
using System.Collections;
using System.Linq;
using System.Net.NetworkInformation;

namespace NETWORKLIST
{
    public enum NLM_ENUM_NETWORK
    {
        NLM_ENUM_NETWORK_CONNECTED = 1
    }

    public enum NLM_NETWORK_CATEGORY
    {
        NLM_NETWORK_CATEGORY_PUBLIC = 0,
        NLM_NETWORK_CATEGORY_PRIVATE = 1,
        NLM_NETWORK_CATEGORY_DOMAIN_AUTHENTICATED = 2
    }

    public interface INetwork
    {
        NLM_NETWORK_CATEGORY GetCategory();
    }

    internal class Network : INetwork
    {
        public NLM_NETWORK_CATEGORY GetCategory()
        {
            string category = Environment.GetEnvironmentVariable("NLM_NETWORK_CATEGORY");
            if (string.IsNullOrEmpty(category))
                return NLM_NETWORK_CATEGORY.NLM_NETWORK_CATEGORY_PRIVATE;
            return (NLM_NETWORK_CATEGORY)Enum.Parse(typeof(NLM_NETWORK_CATEGORY), "NLM_NETWORK_CATEGORY_" + category, true);
        }
    }

    public class NetworkListManagerClass
    {
        /// <summary>
        /// Connected networks are the interfaces that are up and not loopback.
        /// </summary>
        public IEnumerable GetNetworks(NLM_ENUM_NETWORK Flags)
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.OperationalStatus == OperationalStatus.Up && i.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(i => (INetwork)new Network()).ToList();
        }
    }
}
