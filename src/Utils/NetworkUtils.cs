namespace DorreZo.Utils
{
    using DorreZo.Manager;
    using System;
    using System.Diagnostics;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;

    /// <summary>
    /// Facts of the machine's active interface: the first interface that is up, is not loopback
    /// and has an IPv4 unicast address. Each value is read anew; empty or false when there is no
    /// such interface or it cannot be read.
    /// </summary>
    public static class NetworkUtils
    {
        public static bool IsNetworkConnected()
        {
            try
            {
                // This counts any interface that is up and is neither loopback nor tunnel; it says
                // nothing of reaching the internet.
                return NetworkInterface.GetIsNetworkAvailable();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in checking network connection: " + e.Message);
                LogManager.Instance.Log("Error in checking network connection: " + e.Message, 1);
                return false;
            }
        }

        public static string MachineIP
        {
            get
            {
                try
                {
                    NetworkInterface networkInterface = GetActiveInterface();
                    if (networkInterface == null)
                        return "";

                    // This is the same IPv4 test that chose the interface, so it finds a match
                    // unless the addresses changed between the two reads.
                    foreach (UnicastIPAddressInformation address in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                            return address.Address.ToString();
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error in reading machine IP: " + e.Message);
                    LogManager.Instance.Log("Error in reading machine IP: " + e.Message, 1);
                }
                // Reached on error, or when the interface lost its IPv4 address after it was
                // chosen.
                return "";
            }
        }

        public static bool IsOnWifi
        {
            get
            {
                try
                {
                    NetworkInterface networkInterface = GetActiveInterface();
                    // A wired interface listed before the wireless one is chosen first, so a
                    // machine on both reports false.
                    return networkInterface != null && networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error in reading network type: " + e.Message);
                    LogManager.Instance.Log("Error in reading network type: " + e.Message, 1);
                    return false;
                }
            }
        }

        /// <summary>
        /// MAC address of the active interface as 12 upper-case hex digits, e.g. 02FC00000001.
        /// </summary>
        public static string UniqueMAC
        {
            get
            {
                try
                {
                    NetworkInterface networkInterface = GetActiveInterface();
                    // PhysicalAddress.ToString gives the bytes as hex without separators, and
                    // empty for an interface without one.
                    return networkInterface == null ? "" : networkInterface.GetPhysicalAddress().ToString();
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error in reading MAC address: " + e.Message);
                    LogManager.Instance.Log("Error in reading MAC address: " + e.Message, 1);
                    return "";
                }
            }
        }

        /// <summary>
        /// First IPv4 gateway of the active interface.
        /// </summary>
        public static string GatewayAddress
        {
            get
            {
                try
                {
                    NetworkInterface networkInterface = GetActiveInterface();
                    if (networkInterface == null)
                        return "";

                    // Only the chosen interface is searched; one with only an IPv6 gateway gives
                    // empty.
                    foreach (GatewayIPAddressInformation gateway in networkInterface.GetIPProperties().GatewayAddresses)
                    {
                        if (gateway.Address.AddressFamily == AddressFamily.InterNetwork)
                            return gateway.Address.ToString();
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error in reading gateway address: " + e.Message);
                    LogManager.Instance.Log("Error in reading gateway address: " + e.Message, 1);
                }
                return "";
            }
        }

        private static NetworkInterface GetActiveInterface()
        {
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // The first match in GetAllNetworkInterfaces order wins, and every property here
                // shares this choice.
                if (networkInterface.OperationalStatus != OperationalStatus.Up ||
                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;

                foreach (UnicastIPAddressInformation address in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    // An interface with only IPv6 addresses is passed over.
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        return networkInterface;
                }
            }
            return null;
        }
    }
}
