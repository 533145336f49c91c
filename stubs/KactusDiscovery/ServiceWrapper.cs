// Stand-in for ServiceWrapper<T> of the KactusDiscovery library, which can't be had here.
// It opens a WCF session channel of T to net.tcp://{address}/{service}; every new wrapper makes
// a new channel.
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T> where T : class
    {
        public T Channel { get; private set; }

        /// <param name="valueA">The application server's address, host:port.</param>
        /// <param name="valueB">The service's name.</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }
    }
}
