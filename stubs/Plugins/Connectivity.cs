// Replacement for Xam.Plugin.Connectivity (not served here): the machine's real network state.
using System.Net.NetworkInformation;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        /// <summary>
        /// Settable here; the plugin's Current is read-only.
        /// </summary>
        public static Abstractions.IConnectivity Current { get; set; } = new MachineConnectivity();

        class MachineConnectivity : Abstractions.IConnectivity
        {
            public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
