using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KactusClient;
using Xunit;

namespace KNmGDpreBD.Tests
{
    /// <summary>
    /// Each test connects a new AppServerBridge to the stand-in application server hosted in this
    /// process on a free port, as the COM client does: Set_Appserver, ProgramLogin, then the call.
    /// </summary>
    public class AppServerBridgeTests : IDisposable
    {
        private readonly int puerto;
        private ServiceHost host;
        private readonly AppServerBridge bridge = new AppServerBridge();

        public AppServerBridgeTests()
        {
            // Binding to port 0 makes the system pick a free port. The listener is stopped right
            // away so the stub can open that same port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = AppServerStub.Abrir(puerto);
            bridge.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            // Abort ends the host at once without waiting for open sessions. It acts on whichever
            // host ReiniciarServidor opened last.
            host.Abort();
        }

        private void Ingresar()
        {
            // After this login the stub stores "ana" as the session user, which is why every
            // echoed answer below starts with "ana:".
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
        }

        /// <summary>
        /// Drops every open connection: the server is aborted and opened again on the same port.
        /// </summary>
        private void ReiniciarServidor()
        {
            host.Abort();
            // The new host has no logged-in session. Any call that reaches it only gets an answer
            // if the bridge logs in again on the new connection.
            host = AppServerStub.Abrir(puerto);
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElErrorDelServidor()
        {
            object dataOut;
            string txtError;

            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out txtError));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);

            Assert.Equal(1, bridge.ProgramLogin(new object[] { "", "clave" }, out dataOut, out txtError));
            Assert.Equal("Usuario vacío", txtError);
        }

        [Fact]
        public void LecturaDeDatos_DevuelveLoQueElServidorArmo()
        {
            Ingresar();
            object ownerData = "o1";
            int recsOut;

            // No values are sent, so only the user and the colon come back.
            Assert.Equal("ana:", bridge.AS_GetProviderNames());
            Assert.Equal("ana:Prov", bridge.AS_GetParams("Prov", ref ownerData));
            // OwnerData is passed by ref, and it returns as the echo of the "o1" that was sent.
            Assert.Equal("ana:o1", ownerData);
            Assert.Equal("ana:Prov|fila|2", bridge.AS_RowRequest("Prov", "fila", 2, ref ownerData));

            object parametros = 5;
            // The empty field between 0 and {5} shows that the null CommandText arrived as empty
            // text, because the stub prints a null value as "null". The single 5 arrived wrapped
            // in a one-element array.
            Assert.Equal("ana:Prov|10|0||{5}", bridge.AS_GetRecords("Prov", 10, out recsOut, 0, null, ref parametros, ref ownerData));
            // RecsOut is the stub's Params.Length, so 1 means one element reached the server.
            Assert.Equal(1, recsOut);
            Assert.Equal("", parametros);
            parametros = DBNull.Value;
            // DBNull also gives RecsOut 1, so one element arrived, but its text is empty and it
            // prints as {}.
            Assert.Equal("ana:Prov|10|0|sel|{}", bridge.AS_GetRecords("Prov", 10, out recsOut, 0, "sel", ref parametros, ref ownerData));
            Assert.Equal(1, recsOut);

            Assert.Equal("ana:Prov|{a,b}", bridge.AS_DataRequest("Prov", new object[] { "a", "b" }));
            Assert.Equal("ana:Prov|{}", bridge.AS_DataRequest("Prov", DBNull.Value));
        }

        [Fact]
        public void ApplyUpdatesYExecute_LleganAlServidor()
        {
            Ingresar();
            object ownerData = "o1";
            object parametros = "p1";
            int errorCount;

            // ErrorCount is set to the MaxErrors value sent, which is 3. OwnerData comes back as
            // the echo of the provider name and "o1".
            Assert.Equal("ana:d1", bridge.AS_ApplyUpdates("Prov", "d1", 3, out errorCount, ref ownerData));
            Assert.Equal(3, errorCount);
            Assert.Equal("ana:Prov|o1", ownerData);
            // The stub returns null for a null delta, and the assertion expects the bridge to give
            // DBNull.Value instead.
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("Prov", null, 3, out errorCount, ref ownerData));

            bridge.AS_Execute("Prov", "cmd", ref parametros, ref ownerData);
            Assert.Equal("ana:Prov|cmd|p1", parametros);
        }

        [Fact]
        public void EjecutarSQL_DevuelveCodigoDatosYError()
        {
            Ingresar();
            object dataOut;
            string txtError;

            // The stub returns the number of values in pDataIN, so two values give 2, and dataOut
            // holds their single echoed string.
            Assert.Equal(2, bridge.EjecutarSQL(new object[] { "SELECT ?", 7 }, out dataOut, out txtError));
            Assert.Equal(new object[] { "ana:SELECT ?|7" }, (object[])dataOut);
            Assert.Equal("", txtError);
        }

        [Fact]
        public void FuncionesDelServidor_DevuelvenSuRespuesta()
        {
            Ingresar();
            object dataOut;
            string txtError;

            // The return of 1 and the bare "ana:" mean one element arrived and it printed as empty
            // text.
            Assert.Equal(1, bridge.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana:" }, (object[])dataOut);
            // The function name and the array count as two values, so the call returns 2.
            Assert.Equal(2, bridge.ExecRemoteFunction("Sumar", new object[] { 1, 2 }, out dataOut, out txtError));
            Assert.Equal(new object[] { "ana:Sumar|{1,2}" }, (object[])dataOut);
            Assert.Equal(1, bridge.Progreso(new object[] { "paso" }, out dataOut, out txtError));
            Assert.Equal(new object[] { "ana:paso" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveElRelojDelServidor()
        {
            Ingresar();
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Configuracion_LlegaAlServidor()
        {
            Ingresar();
            object dataOut;

            // AsignaEmpresa and ActualizarSalidas only set session fields.
            // BuscarPathProgramaArreglo then returns those fields next to its echo, so all three
            // calls must share one session.
            bridge.AsignaEmpresa(new object[] { "E1" });
            bridge.ActualizarSalidas("P1");
            bridge.BuscarPathProgramaArreglo(new object[] { "prog" }, "par", "T", "U", out dataOut);
            Assert.Equal(new object[] { "ana:{prog}|par|T|U", "E1", "P1" }, (object[])dataOut);
            // GenerarRMT returns the length of the array it was sent.
            Assert.Equal(2, bridge.GenerarRMT(new object[] { "a", "b" }));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Ingresar();
            bridge.Dispose();
            // Once the bridge is disposed, a call fails as a COMException.
            Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionSinReconectar()
        {
            Ingresar();
            object parametros = null;
            object ownerData = null;
            object dataOut;
            string txtError;

            // The FaultException text raised by the stub reaches the caller unchanged as the
            // COMException message.
            Assert.Equal("Comando vacío", Assert.Throws<COMException>(() => bridge.AS_Execute("Prov", "", ref parametros, ref ownerData)).Message);
            Assert.Equal("Sentencia vacía", Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "" }, out dataOut, out txtError)).Message);
        }

        [Fact]
        public void ConexionCaida_ReintentaSoloDondeCorresponde()
        {
            Ingresar();
            object dataOut;
            string txtError;
            object parametros = DBNull.Value;
            object ownerData = null;
            int recsOut;

            // Under Mono a dropped connection fails as a timeout. A timed out statement or delta may
            // have run on the server, so it is not sent again; the reconnect serves the next call.
            ReiniciarServidor();
            // The first call after the drop fails, and the statement is not sent again.
            Assert.Contains("System.TimeoutException", Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out txtError)).Message);
            // This answer shows the bridge reconnected, because the stub faults for any session
            // that has not logged in. The "ana" prefix shows the login was repeated with the last
            // user given.
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out txtError));
            Assert.Equal(new object[] { "ana:SELECT 1" }, (object[])dataOut);

            ReiniciarServidor();
            // A delta is not sent again after a timeout either.
            Assert.Contains("System.TimeoutException", Assert.Throws<COMException>(() => bridge.AS_ApplyUpdates("Prov", "d1", 3, out recsOut, ref ownerData)).Message);

            ReiniciarServidor();
            // A read is retried on the new connection, so it succeeds even as the first call after
            // the drop.
            Assert.Equal("ana:Prov|1|0||{}", bridge.AS_GetRecords("Prov", 1, out recsOut, 0, "", ref parametros, ref ownerData));

            ReiniciarServidor();
            // AS_Execute is not retried after the drop, and the call surfaces as a COMException.
            Assert.Throws<COMException>(() => bridge.AS_Execute("Prov", "cmd", ref parametros, ref ownerData));

            bridge.Set_Appserver("localhost", puerto.ToString());
            Ingresar();
            ReiniciarServidor();
            // After a new Set_Appserver and login, a dropped Generic call fails with this message
            // text.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => bridge.Generic(DBNull.Value, out dataOut)).Message);

            // Under Mono the second call on a dropped channel fails with IOException, which is not retried.
            Assert.Contains("System.IO.IOException", Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out txtError)).Message);
        }

        [Fact]
        public void ConexionCaida_LoginFallidoAlReconectar()
        {
            object dataOut;
            string txtError;

            Assert.Equal(1, bridge.ProgramLogin(new object[] { "", "clave" }, out dataOut, out txtError));
            ReiniciarServidor();
            // "Usuario vacío" comes only from the stub's ProgramLogin, so the reconnect logged in
            // again with the empty user from the failed attempt. That login error is passed on as
            // the exception message.
            Assert.Equal("Usuario vacío", Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out txtError)).Message);

            ReiniciarServidor();
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out txtError));
            // On the dropped connection ProgramLogin still returns 0, but dataOut is 0 rather than
            // the user array, and the error text is not empty.
            Assert.Equal(0, dataOut);
            Assert.NotEqual("", txtError);
        }
    }
}
