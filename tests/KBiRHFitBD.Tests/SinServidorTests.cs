/*
 * Checks how KBiRHFit reports a server it cannot reach. ProgramLogin must return 1 with an error
 * text naming the net.tcp endpoint. BuscarFechaServidor must instead throw a COMException carrying
 * the inactivity message.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KBiRHFitBD;
using Xunit;

namespace KBiRHFitBD.Tests
{
    // Sin servidor: Set_Appserver apunta a un puerto de esta máquina donde nadie escucha
    public class SinServidorTests
    {
        private static KBiRHFit ClienteSinServidor()
        {
            // Binding port 0 and stopping right away gives a port number that was free a moment
            // ago and that this listener no longer holds.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();

            KBiRHFit cliente = new KBiRHFit();
            cliente.Set_Appserver("localhost", puerto.ToString());
            return cliente;
        }

        [Fact]
        public void ProgramLogin_SinServidor_DevuelveUnoConElErrorDeComunicacion()
        {
            KBiRHFit cliente = ClienteSinServidor();

            int resultado = cliente.ProgramLogin(new object[] { "ADMIN" }, out object dataOut, out string txtError);

            Assert.Equal(1, resultado);
            Assert.False(string.IsNullOrEmpty(txtError));
            Assert.Contains("net.tcp://localhost", txtError);
        }

        [Fact]
        public void BuscarFechaServidor_SinServidor_LanzaCOMExceptionDeInactividad()
        {
            KBiRHFit cliente = ClienteSinServidor();

            COMException ex = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());

            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }
    }
}
