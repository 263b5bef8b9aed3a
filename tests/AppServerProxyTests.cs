/*
 * Drives AppServerProxy against one AppServerProcess that xUnit shares across all tests of this
 * class. Each test gets its own proxy from the constructor, which Dispose closes afterward, so
 * each test starts a new unauthenticated session and must call Login first. The in-memory database
 * is shared by the tests until a restart empties it. The assertions fix how the proxy converts
 * values between the two sides: null and DBNull.Value, arrays of rows, and server faults turned
 * into COMException.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using AppServerBridge;
using Xunit;

namespace KNmHdisrBD.Tests
{
    public class AppServerProxyTests : IClassFixture<AppServerProcess>, IDisposable
    {
        private readonly AppServerProcess server;
        private readonly AppServerProxy proxy = new AppServerProxy();
        private object ownerData = null;

        public AppServerProxyTests(AppServerProcess server)
        {
            this.server = server;
            proxy.Set_Appserver(server.Server, "KNmHdisrWCF");
        }

        public void Dispose() => proxy.Dispose();

        private object[] Login()
        {
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "clave" }, out object session, out string error));
            return (object[])session;
        }

        private object[] Sql(string sql)
        {
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { sql }, out object rows, out string error));
            return (object[])rows;
        }

        [Fact]
        public void LoginReturnsSessionOrRefusal()
        {
            Assert.Equal(1, proxy.ProgramLogin(new object[] { "", "clave" }, out object refused, out string error));
            Assert.Contains("rechazado", error);

            object[] session = Login();
            Assert.Equal("ana", session[0]);
            Assert.False(string.IsNullOrEmpty((string)session[1]));
        }

        [Fact]
        public void EjecutarSqlReturnsRowsOrError()
        {
            Login();
            object[] rows = Sql("SELECT 7, 'siete', NULL");
            // SQLite hands integers back as long, hence 7L, and the stub maps NULL to null.
            Assert.Equal(new object[] { 7L, "siete", null }, (object[])rows.Single());

            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "SELEC mal" }, out object none, out string error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void ProviderUpdatesExecutesAndReads()
        {
            Login();
            // A plain CREATE TABLE works here because only this test creates empleados and every
            // server start begins with an empty database.
            Sql("CREATE TABLE empleados (id INTEGER PRIMARY KEY, nombre TEXT)");

            object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            // The stub returns null when no row fails, and the test expects the proxy to hand that
            // back as DBNull.Value.
            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("empleados", delta, -1, out int errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            // id is INTEGER PRIMARY KEY, so inserting 1 again fails. The failure is counted in
            // errorCount and returned as a message instead of being thrown.
            object failed = proxy.AS_ApplyUpdates("empleados", new object[] { new object[] { 1, "Otra" } }, -1, out errorCount, ref ownerData);
            Assert.Equal(1, errorCount);
            Assert.Contains("UNIQUE", (string)((object[])failed).Single());

            object parameters = null;
            proxy.AS_Execute("empleados", "INSERT INTO empleados VALUES (3, 'Eva')", ref parameters, ref ownerData);

            parameters = DBNull.Value;
            // With no CommandText the stub selects the whole table and stops after Count rows: of
            // rows 1, 2 and 3 only two come back. Params goes in as DBNull.Value and is expected
            // back as "".
            object[] rows = (object[])proxy.AS_GetRecords("empleados", 2, out int recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(2, recsOut);
            Assert.Equal(new object[] { 1L, "Ana" }, (object[])rows[0]);
            Assert.Equal("", parameters);
            rows = (object[])proxy.AS_GetRecords("empleados", -1, out recsOut, 0, "SELECT nombre FROM empleados WHERE id = 3", ref parameters, ref ownerData);
            Assert.Equal("Eva", ((object[])rows.Single())[0]);

            // The stub's AS_GetParams returns the table's column names, not parameter values.
            Assert.Equal(new object[] { "id", "nombre" }, (object[])proxy.AS_GetParams("empleados", ref ownerData));
            Assert.Contains("empleados", ((string)proxy.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void RequestsAndGenericPassDataThroughWithDbNullAsEmpty()
        {
            Login();
            Assert.Equal("fila", proxy.AS_RowRequest("empleados", "fila", 0, ref ownerData));
            Assert.Equal(new object[] { "a", 1 }, (object[])proxy.AS_DataRequest("empleados", new object[] { "a", 1 }));
            // A DBNull.Value argument is expected to reach the server as a one-element array
            // holding "", which the stub echoes.
            Assert.Equal(new object[] { "" }, (object[])proxy.AS_DataRequest("empleados", DBNull.Value));

            // For the same reason Generic returns 1, the length of that { "" } array.
            Assert.Equal(1, proxy.Generic(DBNull.Value, out object generic));
            Assert.Equal(new object[] { "" }, (object[])generic);
            Assert.Equal(2, proxy.Generic(new object[] { "x", "y" }, out generic));
            Assert.Equal(new object[] { "x", "y" }, (object[])generic);

            Assert.Equal(3, proxy.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void ServerDatePathsCompanyAndExits()
        {
            Login();
            // The server runs on this machine, so its clock should be within a minute of the
            // test's clock.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            proxy.BuscarPathProgramaArreglo(new object[] { "KNmNomina" }, "", "A", "ana", out object paths);
            Assert.EndsWith("KNmNomina.exe", (string)((object[])paths).Single());

            proxy.AsignaEmpresa(new object[] { "EMP01" });
            proxy.ActualizarSalidas("KNmNomina");
            // The output handler adds lines on another thread, so the list is read under the same
            // lock.
            lock (server.Output)
            {
                Assert.Contains("AsignaEmpresa: EMP01", server.Output);
                Assert.Contains("ActualizarSalidas: KNmNomina", server.Output);
            }
        }

        [Fact]
        public void ServerFaultsBecomeComExceptionsWithTheServerText()
        {
            // This test has not logged in yet, so the new session fails the server's login check.
            // The fault text should come through as the COMException message.
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => proxy.BuscarFechaServidor()).Message);

            Login();
            object parameters = DBNull.Value;
            COMException fault = Assert.Throws<COMException>(() => proxy.AS_GetRecords("no_existe", -1, out int recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Contains("no such table", fault.Message);
        }

        [Fact]
        public void RetryingCallsReconnectAndLogInAgainAfterARestart()
        {
            Login();
            // The restart drops the session. The call below is expected to reconnect and log in
            // again without the test calling Login.
            server.Restart();
            Assert.Equal(new object[] { 1L }, (object[])Sql("SELECT 1").Single());

            server.Restart();
            object parameters = DBNull.Value;
            // No provider name is given, but CommandText is set, so the stub runs the command
            // instead of SELECT * FROM.
            object[] rows = (object[])proxy.AS_GetRecords("", -1, out int recsOut, 0, "SELECT 2", ref parameters, ref ownerData);
            Assert.Equal(new object[] { 2L }, (object[])rows.Single());
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Login();
            proxy.Dispose();
            // After Dispose, a call is expected to fail as a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => proxy.BuscarFechaServidor()).Message);
        }
    }
}
