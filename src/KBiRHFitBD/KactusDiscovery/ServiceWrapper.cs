using System.ServiceModel;

namespace KactusDiscovery
{
    /*
    Une la librería con el servidor de aplicaciones Kactus:
    crea el canal WCF net.tcp hacia net.tcp://<servidor>:<puerto>/<contrato>.
     */
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            // Sin seguridad y con sesión (el contrato la exige); mensajes grandes para los datos de los cds
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            // WCF requires MaxBufferSize to equal MaxReceivedMessageSize in buffered transfer
            // mode, so both are raised together.
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;

            ChannelFactory<T> factory = new ChannelFactory<T>(binding,
                new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }
    }
}
