using KNmPacntBD;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace KNmPacntBD.Tests
{
    public class KNmPacntTests
    {
        private const int IdleSeconds = 2;
        private static readonly string Port = KNmPacntWCF.Program.Start(0, "admin", "clave", IdleSeconds).ToString();

        private static KNmPacnt Connect()
        {
            KNmPacnt server = new KNmPacnt();
            server.Set_Appserver("localhost", Port);
            // The result is not checked, so every test that uses Connect relies on the admin and
            // clave credentials given to Start above.
            server.ProgramLogin(new object[] { "admin", "clave" }, out object dataOut, out string error);
            return server;
        }

        // What the stand-in, which runs in this process, prints during the call.
        private static string ServerOutput(Action call)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                call();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        // The next call times out on the client, as when the server answers too late.
        private static void TimeOutNextCall(KNmPacnt server)
        {
            ((IContextChannel)typeof(KNmPacnt).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).OperationTimeout = TimeSpan.FromTicks(1);
        }

        private static void WaitIdleClose()
        {
            Thread.Sleep((IdleSeconds + 1) * 1000);
        }

        [Fact]
        public void ProgramLogin_AcceptsTheUser_AndRefusesAWrongPassword()
        {
            KNmPacnt server = new KNmPacnt();
            server.Set_Appserver("localhost", Port);
            Assert.Equal(0, server.ProgramLogin(new object[] { "admin", "clave" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "admin" }, (object[])dataOut);
            Assert.Equal(1, server.ProgramLogin(new object[] { "admin", "mala" }, out dataOut, out error));
            Assert.Equal("Usuario o clave no válidos", error);
            server.Dispose();
            // After Dispose the object is pointed at port 1, where nothing is expected to listen.
            // The failure is expected as return value 1 with the address in the error text, not as
            // an exception.
            server.Set_Appserver("localhost", "1");
            Assert.Equal(1, server.ProgramLogin(new object[] { "admin", "clave" }, out dataOut, out error));
            Assert.Contains("localhost:1", error);
        }

        [Fact]
        public void CallBeforeLogin_RaisesTheServerFault()
        {
            KNmPacnt server = new KNmPacnt();
            server.Set_Appserver("localhost", Port);
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => server.AS_GetProviderNames()).Message);
            server.Dispose();
        }

        [Fact]
        public void ApplyUpdates_ListProviders_ReadRecordsBack()
        {
            KNmPacnt server = Connect();
            object ownerData = null;
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("Empleados", new object[] { "Ana", "Luis" }, -1, out int errorCount, ref ownerData));
            Assert.Equal("Empleados", server.AS_GetProviderNames());
            object parameters = DBNull.Value;
            // A count of 1 keeps only the first of Ana and Luis, and RecsOut matches at 1.
            Assert.Equal(new object[] { "Ana" }, (object[])server.AS_GetRecords("Empleados", 1, out int recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            parameters = "uno";
            Assert.Equal(2, ((object[])server.AS_GetRecords("Empleados", -1, out recsOut, 0, "", ref parameters, ref ownerData)).Length);
            Assert.Equal("Luis", server.AS_RowRequest("Empleados", "Luis", 0, ref ownerData));
            // With a one-tick operation timeout the call fails on the client, and a COMException
            // whose text names TimeoutException is expected.
            TimeOutNextCall(server);
            Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => server.AS_ApplyUpdates("Empleados", new object[] { "Eva" }, -1, out errorCount, ref ownerData)).Message);
            server.Dispose();
        }

        [Fact]
        public void Execute_GetParams_DataRequest()
        {
            KNmPacnt server = Connect();
            object ownerData = null;
            object parameters = new object[] { "p1" };
            server.AS_Execute("Empleados", "UPDATE", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "p1" }, (object[])server.AS_GetParams("Empleados", ref ownerData));
            Assert.Equal(new object[] { "" }, (object[])server.AS_DataRequest("Empleados", DBNull.Value));
            server.Dispose();
        }

        [Fact]
        public void Generic_SendsDBNullAsAnEmptyItem()
        {
            KNmPacnt server = Connect();
            Assert.Equal(1, server.Generic(DBNull.Value, out object dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            server.Dispose();
        }

        [Fact]
        public void BuscarFechaServidor_GivesTheServerDate()
        {
            KNmPacnt server = Connect();
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            server.Dispose();
        }

        [Fact]
        public void ActualizarSalidas_ReachesTheServer()
        {
            KNmPacnt server = Connect();
            Assert.Contains("ActualizarSalidas: KNmNomina", ServerOutput(() => server.ActualizarSalidas("KNmNomina")));
            server.Dispose();
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesAPathForEachProgram()
        {
            KNmPacnt server = Connect();
            server.BuscarPathProgramaArreglo(new object[] { "KNmNomina" }, "", "A", "admin", out object paths);
            Assert.Equal(new object[] { Path.Combine(Environment.CurrentDirectory, "KNmNomina.exe") }, (object[])paths);
            server.Dispose();
        }

        [Fact]
        public void GenerarRMT_GivesTheServerAnswer()
        {
            KNmPacnt server = Connect();
            Assert.Equal(2, server.GenerarRMT(new object[] { "2026", "12" }));
            server.Dispose();
        }

        [Fact]
        public void AsignaEmpresa_ReachesTheServer()
        {
            KNmPacnt server = Connect();
            Assert.Contains("AsignaEmpresa: 01", ServerOutput(() => server.AsignaEmpresa(new object[] { "01" })));
            server.Dispose();
        }

        [Fact]
        public void EjecutarSQL_GivesTheDataAndTheErrorText()
        {
            KNmPacnt server = Connect();
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
            Assert.Equal("", error);
            TimeOutNextCall(server);
            Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error)).Message);
            // After the timed-out call, a normal call on the same object is expected to succeed
            // again.
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 2" }, out dataOut, out error));
            server.Dispose();
        }

        [Fact]
        public void LostSession_ReconnectsAndLogsInAgain()
        {
            KNmPacnt server = Connect();
            WaitIdleClose();
            // The server dropped the idle session, so this call can succeed only if KNmPacnt
            // reconnects and logs in again.
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
            server.Dispose();
        }

        [Fact]
        public void LostSession_RefusedReLogin_RaisesItsText()
        {
            KNmPacnt server = Connect();
            // The last login given uses a wrong password, so the login after the idle close is
            // expected to be refused and its text raised.
            server.ProgramLogin(new object[] { "admin", "mala" }, out object dataOut, out string error);
            WaitIdleClose();
            Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(() => server.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void LostSession_WithoutReconnect_RaisesInactivity_AndDisposeAborts()
        {
            KNmPacnt server = Connect();
            WaitIdleClose();
            // Unlike EjecutarSQL and AS_GetProviderNames above, Generic after the idle close is
            // expected to fail with KNmPacnt's inactivity text. The call after it fails too, and
            // Dispose must then not throw.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => server.Generic(new object[] { "x" }, out object dataOut)).Message);
            Assert.Throws<COMException>(() => server.Generic(new object[] { "x" }, out object dataOut));
            server.Dispose();
        }

        [Fact]
        public void Dispose_ClosesTheConnection()
        {
            KNmPacnt server = Connect();
            server.Dispose();
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }
    }
}
