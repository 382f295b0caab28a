using System;
using System.Net.Sockets;
using CommonLibrary.Network;

namespace GroundSchool
{
    /// <summary>A host is reachable when a TCP connection to its address and port opens within three seconds.</summary>
    public class ReachabilityImplementation : Reachability
    {
        public override bool IsHostReachable(string url)
        {
            try
            {
                var uri = new Uri(url);
                using (var client = new TcpClient())
                {
                    return client.ConnectAsync(uri.Host, uri.Port).Wait(TimeSpan.FromSeconds(3)) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
