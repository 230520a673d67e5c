using System.Net.Sockets;

namespace De.Zenmenia.Socket
{
    /// <summary>
    /// The one setting for where the host is: LAPO_HOST (an address) and LAPO_PORT in the
    /// environment, or the properties set by the caller; without them the addresses named here.
    /// </summary>
    public static class LaPoHost
    {
        public static string Address { get; set; } = Environment.GetEnvironmentVariable("LAPO_HOST");

        public static int Port { get; set; } = int.TryParse(Environment.GetEnvironmentVariable("LAPO_PORT"), out int port) ? port : 5000;

        /// <summary>
        /// The servers LaPoSocketTools asks for the local address.
        /// </summary>
        public static string[] Servers { get { return Address != null ? [Address] : ["172.16.1.174", "172.16.21.8", "172.16.1.29"]; } }

        public static TcpClient Connect()
        {
            return new TcpClient(Address ?? "172.16.4.1", Port);
        }
    }
}
