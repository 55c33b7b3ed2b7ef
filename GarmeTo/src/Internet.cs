using System;
using System.Net.NetworkInformation;

namespace GarmeTo
{
    public static class Internet
    {

        /// <summary>
        /// Passing 0 means no speed filter, since Speed is never below zero for an up interface.
        /// </summary>
        public static bool IsNetworkAvailable()
        {
            return IsNetworkAvailable(0);
        }

        /// <returns>
        /// 	<c>true</c> if it is available; otherwise, <c>false</c>.
        /// </returns>
        /// <summary>
        /// Indicates whether any network connection is available
        /// Filter connections below a specified speed, as well as virtual network cards.
        /// </summary>
        /// <param name="minimumSpeed">The minimum speed required. Passing 0 will not filter connection using speed.</param>
        public static bool IsNetworkAvailable(long minimumSpeed)
        {
            // A false system-wide check returns false at once, before any interface is enumerated.
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;

            // Returns true on the first interface that passes every filter; order of enumeration
            // does not change the result.
            foreach (NetworkInterface netif in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Discard inactive connections
                if (netif.OperationalStatus != OperationalStatus.Up)
                    continue;

                //Discard Loopback and Tunnel adapters
                if (netif.NetworkInterfaceType == NetworkInterfaceType.Loopback || netif.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                    continue;

                // Discard slow connections
                if (netif.Speed < minimumSpeed)
                    continue;

                // Discard virtual cards (virtual box, virtual pc, etc.)
                if ((netif.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) 
                    || (netif.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0)
                    || netif.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                    continue;
                // A network interface passed all tests.
                return true;
            }
            // Reached when no interfaces exist or every one was filtered out.
            return false;
        }
    }
} 
