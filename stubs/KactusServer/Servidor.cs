/*
Stand-in del servidor de aplicaciones Kactus: escucha en 127.0.0.1 y habla el protocolo
.NET Message Framing en modo dúplex, un hilo por conexión (sesión). Los mensajes se leen
y escriben con el codificador binario de sesión del paquete cliente de WCF; la acción de
cada petición elige la operación del contrato IKBiRHFitWCF que atiende ServicioKactus.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using System.Xml;
using KBiRHFitBD.ServiceReference;

namespace KactusServer
{
    public class Servidor
    {
        private readonly TcpListener escucha;
        private readonly int segundosInactividad;
        private readonly ContractDescription contrato = ContractDescription.GetContract(typeof(IKBiRHFitWCF));
        private readonly Almacen almacen = new Almacen();
        private int sesiones;

        // Una línea por llamada, como se imprimen
        public ConcurrentQueue<string> Registro { get; } = new ConcurrentQueue<string>();
        public int Puerto { get { return ((IPEndPoint)escucha.LocalEndpoint).Port; } }

        public Servidor(int puerto, int segundosInactividad)
        {
            escucha = new TcpListener(IPAddress.Loopback, puerto);
            this.segundosInactividad = segundosInactividad;
        }

        public void Iniciar()
        {
            escucha.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient cliente = escucha.AcceptTcpClient();
                        new Thread(() => AtenderSesion(cliente)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                    // Detener cierra la escucha
                }
            }) { IsBackground = true }.Start();
        }

        public void Detener()
        {
            escucha.Stop();
        }

        private void Escribir(int sesion, string texto)
        {
            string linea = "[sesión " + sesion + "] " + texto;
            Registro.Enqueue(linea);
            Console.WriteLine(linea);
        }

        private void AtenderSesion(TcpClient cliente)
        {
            int sesion = Interlocked.Increment(ref sesiones);
            ServicioKactus servicio = new ServicioKactus(sesion, almacen);
            BinaryMessageEncodingBindingElement elemento = new BinaryMessageEncodingBindingElement();
            XmlDictionaryReaderQuotas.Max.CopyTo(elemento.ReaderQuotas);
            MessageEncoder codificador = elemento.CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);

            using (cliente)
            using (NetworkStream flujo = cliente.GetStream())
            {
                flujo.ReadTimeout = segundosInactividad * 1000;
                try
                {
                    LeerPreambulo(flujo);
                    flujo.WriteByte(0x0B);
                    while (true)
                    {
                        int registro = flujo.ReadByte();
                        if (registro != 0x06)
                        {
                            Escribir(sesion, "fin de sesión");
                            // 0x07: fin de la sesión pedido por el cliente
                            if (registro == 0x07)
                            {
                                flujo.WriteByte(0x07);
                            }
                            return;
                        }
                        byte[] datos = LeerBytes(flujo, LeerTamano(flujo));
                        Message peticion = codificador.ReadMessage(new ArraySegment<byte>(datos), buffers, codificador.ContentType);
                        ArraySegment<byte> respuesta = codificador.WriteMessage(Responder(servicio, sesion, peticion), int.MaxValue, buffers);
                        flujo.WriteByte(0x06);
                        EscribirTamano(flujo, respuesta.Count);
                        flujo.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                        buffers.ReturnBuffer(respuesta.Array);
                    }
                }
                catch (IOException ex)
                {
                    // El servidor real cierra las sesiones inactivas
                    bool inactiva = ex.InnerException is SocketException se && se.SocketErrorCode == SocketError.TimedOut;
                    Escribir(sesion, inactiva ? "sesión cerrada por inactividad" : "conexión perdida");
                }
            }
        }

        private Message Responder(ServicioKactus servicio, int sesion, Message peticion)
        {
            OperationDescription operacion = contrato.Operations.First(o => o.Messages[0].Action == peticion.Headers.Action);
            MessageDescription entrada = operacion.Messages[0], salida = operacion.Messages[1];
            ParameterInfo[] parametros = operacion.SyncMethod.GetParameters();
            object[] argumentos = new object[parametros.Length];

            XmlDictionaryReader lector = peticion.GetReaderAtBodyContents();
            lector.ReadStartElement(entrada.Body.WrapperName, entrada.Body.WrapperNamespace);
            foreach (MessagePartDescription parte in entrada.Body.Parts)
            {
                argumentos[Posicion(parametros, parte)] = Serializador(parte, operacion).ReadObject(lector);
            }
            Escribir(sesion, operacion.Name + "(" + string.Join(", ", entrada.Body.Parts.Select(p => Texto(argumentos[Posicion(parametros, p)]))) + ")");

            Message respuesta;
            try
            {
                object resultado = operacion.SyncMethod.Invoke(servicio, argumentos);
                respuesta = Message.CreateMessage(peticion.Version, salida.Action, new CuerpoRespuesta(escritor =>
                {
                    escritor.WriteStartElement(salida.Body.WrapperName, salida.Body.WrapperNamespace);
                    if (salida.Body.ReturnValue != null && salida.Body.ReturnValue.Type != typeof(void))
                    {
                        Serializador(salida.Body.ReturnValue, operacion).WriteObject(escritor, resultado);
                    }
                    foreach (MessagePartDescription parte in salida.Body.Parts)
                    {
                        Serializador(parte, operacion).WriteObject(escritor, argumentos[Posicion(parametros, parte)]);
                    }
                    escritor.WriteEndElement();
                }));
            }
            catch (TargetInvocationException ex) when (ex.InnerException is FaultException)
            {
                Escribir(sesion, "falla: " + ex.InnerException.Message);
                respuesta = Message.CreateMessage(peticion.Version, new FaultCode("Sender"), ex.InnerException.Message,
                                                  "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = peticion.Headers.MessageId;
            return respuesta;
        }

        private static int Posicion(ParameterInfo[] parametros, MessagePartDescription parte)
        {
            return Array.FindIndex(parametros, p => p.Name == parte.Name);
        }

        private static DataContractSerializer Serializador(MessagePartDescription parte, OperationDescription operacion)
        {
            return new DataContractSerializer(parte.Type, parte.Name, parte.Namespace, operacion.KnownTypes);
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo != null ? "[" + string.Join(", ", arreglo.Select(Texto)) + "]" : Convert.ToString(valor);
        }

        private static void LeerPreambulo(Stream flujo)
        {
            while (true)
            {
                switch (flujo.ReadByte())
                {
                    case 0x00: LeerBytes(flujo, 2); break;                   // versión
                    case 0x01: LeerBytes(flujo, 1); break;                   // modo
                    case 0x02: LeerBytes(flujo, LeerTamano(flujo)); break;   // via
                    case 0x03: LeerBytes(flujo, 1); break;                   // codificación conocida
                    case 0x0C: return;                                       // fin del preámbulo
                    default: throw new IOException("Registro de preámbulo no soportado");
                }
            }
        }

        private static int LeerTamano(Stream flujo)
        {
            int tamano = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int b = flujo.ReadByte();
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                tamano |= (b & 0x7F) << desplazamiento;
                if ((b & 0x80) == 0)
                {
                    return tamano;
                }
            }
        }

        private static void EscribirTamano(Stream flujo, int tamano)
        {
            for (; tamano >= 0x80; tamano >>= 7)
            {
                flujo.WriteByte((byte)(tamano | 0x80));
            }
            flujo.WriteByte((byte)tamano);
        }

        private static byte[] LeerBytes(Stream flujo, int cantidad)
        {
            byte[] datos = new byte[cantidad];
            flujo.ReadExactly(datos, 0, cantidad);
            return datos;
        }

        private class CuerpoRespuesta : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> escribir;

            public CuerpoRespuesta(Action<XmlDictionaryWriter> escribir) : base(true)
            {
                this.escribir = escribir;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escribir(escritor);
            }
        }
    }
}
