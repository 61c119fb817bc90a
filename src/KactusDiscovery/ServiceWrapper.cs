using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates the WCF channel to the application server at host and port, over net.tcp with no
    /// security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + host + ":" + port + "/");
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion).CreateChannel();
        }
    }
}
