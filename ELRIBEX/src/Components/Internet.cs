/*
 * Decides whether a usable network connection exists by first asking the OS and then looking for
 * at least one interface that is up, is not loopback or tunnel, reaches a minimum link speed and
 * does not look virtual.
 */
using System;
using System.Net.NetworkInformation;

namespace ELRIBEX.Components
{
    public static class Internet
    {
        public static bool IsNetworkAvailable()
        {
            // A minimum speed of 0 turns off the speed filter for every interface that reports a
            // non-negative speed.
            return IsNetworkAvailable(0);
        }

        public static bool IsNetworkAvailable(long minimumSpeed)
        {
            // A fast OS-level check comes first; when it reports no network, no interface is
            // examined.
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;

            // The first interface that passes every filter ends the search with true.
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                // discard because of standard reasons
                if ((ni.OperationalStatus != OperationalStatus.Up) ||
                    (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback) ||
                    (ni.NetworkInterfaceType == NetworkInterfaceType.Tunnel))
                    continue;

                // this allow to filter modems, serial, etc.
                if (ni.Speed < minimumSpeed)
                    continue;

                // discard virtual cards (virtual box, virtual pc, etc.)
                if ((ni.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) ||
                    (ni.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0))
                    continue;

                // This adapter is excluded by its description on top of the interface-type check
                // above.
                if (ni.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                    continue;

                return true;
            }
            // Reaching here means the OS reported a network but no interface qualified, so the
            // result is still false.
            return false;


        }
    }
}
