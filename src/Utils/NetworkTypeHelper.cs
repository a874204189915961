/*
 * Tells whether this machine is on a private network by asking the Windows Network List Manager
 * COM object for its connected networks.
 */
using NETWORKLIST;

namespace DMCStack.Utils
{
    public class NetworkTypeHelper
    {
        public static bool IsNetworkPrivate() {
            NETWORKLIST.NetworkListManagerClass c = new NETWORKLIST.NetworkListManagerClass();

                foreach (INetwork network in c.GetNetworks(NETWORKLIST.NLM_ENUM_NETWORK.NLM_ENUM_NETWORK_CONNECTED)) {
                    NETWORKLIST.NLM_NETWORK_CATEGORY category = network.GetCategory();

                    // One private or domain-authenticated connected network is enough for true;
                    // public-only or no connections give false.
                    if (category == NETWORKLIST.NLM_NETWORK_CATEGORY.NLM_NETWORK_CATEGORY_DOMAIN_AUTHENTICATED ||
                         category == NETWORKLIST.NLM_NETWORK_CATEGORY.NLM_NETWORK_CATEGORY_PRIVATE)
                    {
                        return true;
                    }
                }
            return false;

         }

    }
}
