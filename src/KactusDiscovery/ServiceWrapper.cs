using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates the WCF channel to the application server: valueA is its host name and valueB its
    /// port, over net.tcp with no security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/");
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion).CreateChannel();
        }
    }
}
