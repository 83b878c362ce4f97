using System.Net.NetworkInformation;

namespace NorbeRa.Helpers {
    /// <summary>
    ///     Helper functions for network information
    /// </summary>
    public static class NetworkHelpers {
        /// <summary>
        ///     Returns whether a network is available
        /// </summary>
        /// <returns></returns>
        public static bool IsNetworkAvailable() {
            // A minimum of zero bps lets any interface speed pass.
            return IsNetworkAvailable(0);
        }

        /// <summary>
        ///     Returns whether a network is available with a minimum speed (bps)
        /// </summary>
        /// <param name="minimumSpeed">The minimum speed.</param>
        /// <returns></returns>
        public static bool IsNetworkAvailable(long minimumSpeed) {
            // Cheap overall check first; when the system reports no network, no interfaces are
            // listed.
            if (!NetworkInterface.GetIsNetworkAvailable()) {
                return false;
            }

            // Returns true for the first interface that is up, is not loopback or tunnel, runs at
            // least minimumSpeed bps, and has no "virtual" in its name or description, ignoring
            // case.
            foreach (var ni in NetworkInterface.GetAllNetworkInterfaces()) {
                // discard because of standard reasons
                if ((ni.OperationalStatus != OperationalStatus.Up) ||
                    (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback) ||
                    (ni.NetworkInterfaceType == NetworkInterfaceType.Tunnel) ||
                    (ni.Speed < minimumSpeed) ||
                    (ni.Description.IndexOf("virtual", System.StringComparison.OrdinalIgnoreCase) >= 0) ||
                    (ni.Name.IndexOf("virtual", System.StringComparison.OrdinalIgnoreCase) >= 0)) {
                    continue; // discard virtual cards (virtual box, virtual pc, etc.)
                }

                return true;
            }

            // Also reached when no interfaces are returned.
            return false;
        }
    }
}
