using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using KactusServer;
using KBiRHFitBD;
using Xunit;

namespace KBiRHFitBD.Tests
{
    // Levanta el stand-in del servidor Kactus en un puerto libre de esta máquina
    public class ServidorFixture : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, which Puerto reads back from the listener;
        /// 600 is the idle limit in seconds.
        /// </summary>
        public Servidor Servidor { get; } = new Servidor(0, 600);

        public ServidorFixture()
        {
            Servidor.Iniciar();
        }

        public void Dispose()
        {
            Servidor.Detener();
        }
    }

    // Cada prueba une KBiRHFit como lo hace el cliente Delphi: Set_Appserver y ProgramLogin
    public class KBiRHFitTests : IClassFixture<ServidorFixture>
    {
        private readonly Servidor servidor;

        public KBiRHFitTests(ServidorFixture fixture)
        {
            servidor = fixture.Servidor;
        }

        /// <summary>
        /// Fails the calling test unless ProgramLogin returns 0. From this server, dataOut comes
        /// back as { user, session number }.
        /// </summary>
        internal static KBiRHFit Conectar(Servidor servidor, string usuario, out object dataOut)
        {
            KBiRHFit cliente = new KBiRHFit();
            cliente.Set_Appserver("localhost", servidor.Puerto.ToString());
            Assert.Equal(0, cliente.ProgramLogin(new object[] { usuario }, out dataOut, out string txtError));
            return cliente;
        }

        [Fact]
        public void ProgramLogin_UsuarioValidoYUsuarioVacio()
        {
            Conectar(servidor, "ADMIN", out object dataOut);
            Assert.Equal("ADMIN", ((object[])dataOut)[0]);

            KBiRHFit cliente = new KBiRHFit();
            cliente.Set_Appserver("localhost", servidor.Puerto.ToString());
            // An empty user makes the server answer 1 without storing a user, so this second
            // client stays without a session.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "" }, out dataOut, out string txtError));
            Assert.Equal("Usuario no indicado", txtError);
        }

        [Fact]
        public void Registros_ApplyUpdatesGetProviderNamesGetRecords()
        {
            KBiRHFit cliente = Conectar(servidor, "ADMIN", out _);
            object ownerData = null;

            object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" }, new object[] { 3, "Eva" } };
            // The server returns null here, and the assertion requires the client to hand that
            // back as DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("Empleados", delta, 0, out int errores, ref ownerData));
            Assert.Equal(0, errores);
            Assert.Contains("Empleados", ((string)cliente.AS_GetProviderNames()).Split(','));

            object parametros = DBNull.Value;
            object[] filas = (object[])cliente.AS_GetRecords("Empleados", -1, out int recsOut, 0, null, ref parametros, ref ownerData);
            // 3 holds only while no other test in this class applies rows to "Empleados", because
            // the fixture's store is shared by all sessions.
            Assert.Equal(3, recsOut);
            Assert.Equal(new object[] { 2, "Luis" }, filas[1]);
            // The server leaves Params untouched, yet the test requires the client to give back ""
            // in parametros, both when DBNull.Value went in and, below, when 7 did.
            Assert.Equal("", parametros);

            parametros = 7;
            filas = (object[])cliente.AS_GetRecords("Empleados", 2, out recsOut, 0, "", ref parametros, ref ownerData);
            Assert.Equal(2, recsOut);
            Assert.Equal(2, filas.Length);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void RowRequestExecuteGetParamsDataRequest()
        {
            KBiRHFit cliente = Conectar(servidor, "ADMIN", out _);
            object ownerData = null;
            object delta = new object[] { new object[] { 10, "Nómina" }, new object[] { 20, "Vacaciones" } };
            cliente.AS_ApplyUpdates("Conceptos", delta, 0, out _, ref ownerData);

            // The row lookup matches on the first field only: { 20 } finds the first stored row
            // whose element 0 equals 20.
            Assert.Equal(new object[] { 20, "Vacaciones" }, cliente.AS_RowRequest("Conceptos", new object[] { 20 }, 0, ref ownerData));

            object parametros = new object[] { "P_EMPRESA", 5 };
            cliente.AS_Execute("Conceptos", "UPDATE", ref parametros, ref ownerData);
            Assert.Equal(new object[] { "P_EMPRESA", 5 }, cliente.AS_GetParams("Conceptos", ref ownerData));

            Assert.Equal(new object[] { "a", 1 }, cliente.AS_DataRequest("Conceptos", new object[] { "a", 1 }));
            // The server echoes Data back, so the expected { "" } requires the client to send
            // DBNull.Value as a one-element array holding an empty string.
            Assert.Equal(new object[] { "" }, cliente.AS_DataRequest("Conceptos", DBNull.Value));
        }

        [Fact]
        public void AsignaEmpresa_SeVeEnGeneric()
        {
            KBiRHFit cliente = Conectar(servidor, "ADMIN", out _);
            cliente.AsignaEmpresa(new object[] { "EMP01" });

            Assert.Equal(2, cliente.Generic(new object[] { "x", 9 }, out object dataOut));
            Assert.Equal(new object[] { "EMP01", "x", 9 }, dataOut);

            // Same DBNull.Value handling: the server receives { "" }, returns its length 1 and
            // puts the company first, giving { "EMP01", "" }.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "EMP01", "" }, dataOut);
        }

        [Fact]
        public void FechaSalidasRMTYPathPrograma()
        {
            KBiRHFit cliente = Conectar(servidor, "ADMIN", out _);

            Assert.True(Math.Abs((cliente.BuscarFechaServidor() - DateTime.Now).TotalMinutes) < 1);

            cliente.ActualizarSalidas("NMNOMINA");
            // ActualizarSalidas returns nothing, so the test reads the server log instead, whose
            // lines look like "[sesión N] Operation(args)".
            Assert.Contains(servidor.Registro, l => l.EndsWith("ActualizarSalidas(NMNOMINA)"));
            Assert.Equal(3, cliente.GenerarRMT(new object[] { "r1", "r2", "r3" }));

            cliente.BuscarPathProgramaArreglo(new object[] { "NMNOMINA", "RHEMPLEA" }, "", "A", "ADMIN", out object dataOut);
            Assert.Equal(new object[] { "Programas/NMNOMINA.exe", "Programas/RHEMPLEA.exe" }, dataOut);
        }

        [Fact]
        public void EjecutarSQL_YSentenciaVacia()
        {
            KBiRHFit cliente = Conectar(servidor, "ADMIN", out _);

            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "DELETE FROM TEMP" }, out object dataOut, out string error));
            // Contains rather than Equal, because dataOut lists every statement that any session
            // has recorded so far on this shared server.
            Assert.Contains("DELETE FROM TEMP", (object[])dataOut);

            Assert.Equal(1, cliente.EjecutarSQL(new object[] { " " }, out dataOut, out error));
            Assert.Equal("Sentencia SQL vacía", error);
        }

        [Fact]
        public void FallaDelServidor_EsCOMExceptionConSuMensaje()
        {
            KBiRHFit cliente = new KBiRHFit();
            cliente.Set_Appserver("localhost", servidor.Puerto.ToString());

            // No ProgramLogin was made, so the server faults with "Sesión no iniciada". The client
            // must raise that fault as a COMException with the same message.
            COMException ex = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.Equal("Sesión no iniciada", ex.Message);
        }

        [Fact]
        public void Dispose_TerminaLaSesion()
        {
            KBiRHFit cliente = Conectar(servidor, "ADMIN", out object dataOut);
            int sesion = (int)((object[])dataOut)[1];

            cliente.Dispose();

            // The server logs "fin de sesión" when the next byte it reads is not a message record.
            // That covers both an end record and a closed stream.
            Assert.Contains("[sesión " + sesion + "] fin de sesión", servidor.Registro);
        }
    }

    public class ReconexionTests
    {
        [Fact]
        public void SesionCerradaPorInactividad_ReconectaConLoginNuevo()
        {
            // The server drops a session after one idle second, so each 2.5-second sleep below
            // outlasts it.
            Servidor servidor = new Servidor(0, 1);
            servidor.Iniciar();
            try
            {
                KBiRHFit cliente = KBiRHFitTests.Conectar(servidor, "ADMIN", out _);
                object ownerData = null, parametros = DBNull.Value;

                Thread.Sleep(2500);
                COMException ex = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
                Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);

                cliente.AS_GetRecords("Empleados", -1, out int recsOut, 0, "", ref parametros, ref ownerData);
                // This call succeeds on a freshly started server whose store has no "Empleados"
                // rows, so 0 rows come back.
                Assert.Equal(0, recsOut);

                Thread.Sleep(2500);
                Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out object dataOut, out string error));
                // The test calls ProgramLogin only once, through Conectar. The other two logins in
                // the log are made by the client itself after the idle closes.
                Assert.Equal(3, servidor.Registro.Count(l => l.Contains("ProgramLogin")));

                // Sin servidor el login de la reconexion falla: es COMException, no se reintenta sin sesion
                servidor.Detener();
                Thread.Sleep(2500);
                ex = Assert.Throws<COMException>(() => cliente.AS_GetRecords("Empleados", -1, out recsOut, 0, "", ref parametros, ref ownerData));
                // With the listener stopped, the failure message is expected to name the endpoint
                // address.
                Assert.Contains("net.tcp://localhost", ex.Message);
            }
            finally
            {
                servidor.Detener();
            }
        }
    }
}
