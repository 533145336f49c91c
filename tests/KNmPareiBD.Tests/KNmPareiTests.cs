/*
 * Exercises KNmParei end to end against a live server. The constructor logs in as demo and keeps
 * the result for the login test, and Dispose tears down both the client and the server. Data
 * packets come back as byte[] XML that Tabla and Columna read into DataTables. Reiniciar restarts
 * the server at the same address with a freshly seeded database, so the restart tests can see
 * which calls recover a lost session and which report inactivity.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmPareiBD.Tests
{
    /// <summary>
    /// Each test hosts the stand-in application server in this process on a free port, seeded from
    /// demo.sql, and connects a KNmParei to it as a client does. The stand-in's database is one per
    /// process, so these tests stay in this one class and run one after another.
    /// </summary>
    public class KNmPareiTests : IDisposable
    {
        const string Servicio = "KNmPareiWCF";
        static readonly string Script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "demo.sql");
        readonly string address;
        readonly KNmParei parei = new KNmParei();
        readonly int login;
        readonly object datosLogin;
        ServiceHost host;
        /// <summary>
        /// OwnerData is passed by ref to every Midas call; the tests never assign it.
        /// </summary>
        object owner;

        public KNmPareiTests()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            address = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServer.Program.Start(address, Servicio, Script);
            parei.Set_Appserver(address, Servicio);
            string error;
            login = parei.ProgramLogin(new object[] { "demo", "demo123" }, out datosLogin, out error);
        }

        public void Dispose()
        {
            parei.Dispose();
            // Abort closes the host at once rather than waiting for open sessions to end.
            host.Abort();
        }

        [Fact]
        public void LoginAcceptsTheDemoUserAndRefusesAWrongPassword()
        {
            Assert.Equal(0, login);
            Assert.Equal("demo", ((object[])datosLogin)[0]);

            object datos;
            string error;
            Assert.Equal(1, parei.ProgramLogin(new object[] { "demo", "otra" }, out datos, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
        }

        [Fact]
        public void GetRecordsReadsEveryRowOrTheRowsThatMatchTheParameters()
        {
            object parametros = DBNull.Value;
            int filas;
            object paquete = parei.AS_GetRecords("EMPLEADOS", -1, out filas, 0, null, ref parametros, ref owner);
            Assert.Equal(new object[] { "Ana Gomez", "Luis Perez", "Marta Ruiz" }, Columna(paquete, "NOMBRE"));
            Assert.Equal(3, filas);
            // The client is expected to hand the parameters back as an empty string, here after
            // DBNull and below after an array.
            Assert.Equal("", parametros);

            parametros = new object[] { 2000 };
            // Only salaries above 2000 pass, so Luis Perez is left out.
            paquete = parei.AS_GetRecords("EMPLEADOS", -1, out filas, 0, "SELECT * FROM EMPLEADOS WHERE SALARIO > ?", ref parametros, ref owner);
            Assert.Equal(new object[] { "Ana Gomez", "Marta Ruiz" }, Columna(paquete, "NOMBRE"));
            Assert.Equal("", parametros);
        }

        [Fact]
        public void ApplyUpdatesInsertsTheDeltaAndReturnsDBNullWhenNoRowFails()
        {
            object parametros = DBNull.Value;
            int filas;
            // A count of 0 gives no rows but keeps the table's columns, which makes it a ready
            // template for the delta.
            DataTable delta = Tabla(parei.AS_GetRecords("EMPLEADOS", 0, out filas, 0, null, ref parametros, ref owner));
            delta.Rows.Add(7, "Nuevo Empleado", 1500);
            var paquete = new MemoryStream();
            delta.WriteXml(paquete, XmlWriteMode.WriteSchema);
            int errores;

            // With no failed row the client gives DBNull.Value, not null.
            Assert.Equal(DBNull.Value, parei.AS_ApplyUpdates("EMPLEADOS", paquete.ToArray(), 0, out errores, ref owner));
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { "Nuevo Empleado" }, Nombres("SELECT * FROM EMPLEADOS WHERE ID = ?", new object[] { 7 }));

            // Sending the same packet again is expected to fail for its one row, giving a string
            // and a count of 1.
            Assert.IsType<string>(parei.AS_ApplyUpdates("EMPLEADOS", paquete.ToArray(), 0, out errores, ref owner));
            Assert.Equal(1, errores);

            // After a restart the server has no session for this client. ApplyUpdates is expected
            // to throw with the inactivity message instead of logging in again as GetRecords does.
            Reiniciar();
            var e = Assert.Throws<COMException>(() => parei.AS_ApplyUpdates("EMPLEADOS", paquete.ToArray(), 0, out errores, ref owner));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
        }

        [Fact]
        public void ExecuteRunsTheCommandAndTurnsItsFaultIntoCOMException()
        {
            // A single value rather than an object[] serves as the parameter.
            object parametros = "Ana Gomez";
            parei.AS_Execute("EMPLEADOS", "UPDATE EMPLEADOS SET SALARIO = 0 WHERE NOMBRE = ?", ref parametros, ref owner);
            Assert.Equal(new object[] { "Ana Gomez" }, Nombres("SELECT * FROM EMPLEADOS WHERE SALARIO = 0", DBNull.Value));

            var e = Assert.Throws<COMException>(() => parei.AS_Execute("EMPLEADOS", "UPDATE NOEXISTE SET X = 1", ref parametros, ref owner));
            Assert.Contains("no such table: NOEXISTE", e.Message);
            // The message carries SQLite's text but no exception type name.
            Assert.DoesNotContain("Exception", e.Message);
        }

        [Fact]
        public void ProviderNamesParamsAndRowRequestDescribeTheTables()
        {
            Assert.Equal(new object[] { "EMPLEADOS", "PROGRAMAS", "RMT", "SALIDAS", "USUARIOS" }, Columna(parei.AS_GetProviderNames(), "name"));
            Assert.Equal(new object[] { "ID", "NOMBRE", "SALARIO" }, Columna(parei.AS_GetParams("EMPLEADOS", ref owner), "name"));
            // RowRequest matches on the first column, ID, so 2 finds Luis Perez.
            Assert.Equal(new object[] { "Luis Perez" }, Columna(parei.AS_RowRequest("EMPLEADOS", 2, 0, ref owner), "NOMBRE"));
        }

        [Fact]
        public void DataRequestSendsDBNullAsAnEmptyItem()
        {
            // DBNull goes out as one empty item, so the joined answer is empty.
            Assert.Equal("", parei.AS_DataRequest("EMPLEADOS", DBNull.Value));
            Assert.Equal("a;1", parei.AS_DataRequest("EMPLEADOS", new object[] { "a", 1 }));
        }

        [Fact]
        public void GenericAnswersWithTheUserAndTheCompanyAssigned()
        {
            parei.AsignaEmpresa(new object[] { "EMP01" });
            object datos;

            Assert.Equal(2, parei.Generic(new object[] { "x", 5 }, out datos));
            Assert.Equal(new object[] { "demo", "EMP01", "x", 5 }, datos);
            // DBNull counts as one empty item, so the count is 1 and the answer ends with an empty
            // string.
            Assert.Equal(1, parei.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "demo", "EMP01", "" }, datos);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServerTime()
        {
            Assert.InRange(parei.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasRecordsTheProgramAndUser()
        {
            parei.ActualizarSalidas("NM001");

            Assert.Equal(new object[] { "NM001", "demo" }, EjecutarSQL("SELECT PROGRAMA, USUARIO FROM SALIDAS"));
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesEachCodesPath()
        {
            object rutas;
            parei.BuscarPathProgramaArreglo(new object[] { "EM001", "XX", "NM001" }, "", "A", "demo", out rutas);

            Assert.Equal(new object[] { "programas/empleados.exe", "", "programas/nomina.exe" }, rutas);
        }

        [Fact]
        public void GenerarRMTStoresTheItems()
        {
            int id = parei.GenerarRMT(new object[] { "a", "b" });

            Assert.Equal(new object[] { "a;b" }, EjecutarSQL("SELECT DATOS FROM RMT WHERE ID = ?", id));
        }

        [Fact]
        public void EjecutarSQLGivesTheValuesOrTheError()
        {
            // SQLite integers come back as long. The two rows with ID below 3 arrive flattened,
            // two values each.
            Assert.Equal(new object[] { 1L, "Ana Gomez", 2L, "Luis Perez" }, EjecutarSQL("SELECT ID, NOMBRE FROM EMPLEADOS WHERE ID < ? ORDER BY ID", 3));

            object datos;
            string error;
            // A bad statement gives 1 and the error text rather than an exception.
            Assert.Equal(1, parei.EjecutarSQL(new object[] { "SELEC 1" }, out datos, out error));
            Assert.Contains("syntax error", error);

            Reiniciar();
            var e = Assert.Throws<COMException>(() => parei.EjecutarSQL(new object[] { "DELETE FROM RMT" }, out datos, out error));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
        }

        [Fact]
        public void GetRecordsReconnectsAndLogsInAgainAfterTheServerRestarts()
        {
            // The restarted database holds the three seeded rows again. GetRecords still succeeds
            // without the test calling ProgramLogin again.
            Reiniciar();

            Assert.Equal(3, Nombres(null, DBNull.Value).Length);
        }

        [Fact]
        public void GenericAfterTheServerRestartsReportsInactivity()
        {
            Reiniciar();
            object datos;

            // Generic, unlike GetRecords, reports the lost session instead of recovering it.
            var e = Assert.Throws<COMException>(() => parei.Generic(DBNull.Value, out datos));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
        }

        [Fact]
        public void CallsAfterDisposeThrowCOMException()
        {
            parei.Dispose();

            // After Dispose even BuscarFechaServidor throws COMException.
            Assert.Throws<COMException>(() => parei.BuscarFechaServidor());
        }

        void Reiniciar()
        {
            // Abort drops the server and every session with it. Start opens a new in-memory
            // database seeded from the script, so earlier changes are gone.
            host.Abort();
            host = AppServer.Program.Start(address, Servicio, Script);
        }

        object[] Nombres(string commandText, object parametros)
        {
            int filas;
            return Columna(parei.AS_GetRecords("EMPLEADOS", -1, out filas, 0, commandText, ref parametros, ref owner), "NOMBRE");
        }

        /// <summary>
        /// Asserts the statement succeeded and returns its values flattened row after row.
        /// </summary>
        object[] EjecutarSQL(params object[] sentencia)
        {
            object datos;
            string error;
            Assert.Equal(0, parei.EjecutarSQL(sentencia, out datos, out error));
            return (object[])datos;
        }

        static DataTable Tabla(object paquete)
        {
            var tabla = new DataTable();
            tabla.ReadXml(new MemoryStream((byte[])paquete));
            return tabla;
        }

        /// <summary>
        /// Gives the values of one column in row order.
        /// </summary>
        static object[] Columna(object paquete, string columna)
        {
            return Tabla(paquete).Rows.Cast<DataRow>().Select(fila => fila[columna]).ToArray();
        }
    }
}
