// A COM client's part, through IKNmParei and Midas.IAppServer:
// mono Example.exe address service user password
using System;
using System.Data;
using System.IO;
using KNmPareiBD;

namespace Example
{
    /// <summary>
    /// Expects address, service, user and password in args[0] to args[3]; a refused login ends with
    /// exit code 1 before any table is read.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            var parei = new KNmParei();
            IKNmParei cliente = parei;
            // The same KNmParei object serves both interfaces, so the Midas calls below go through
            // the object that logged in.
            Midas.IAppServer appServer = parei;
            object datos;
            string error;

            cliente.Set_Appserver(args[0], args[1]);
            if (cliente.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) != 0)
            {
                Console.WriteLine("Login rechazado: " + error);
                return 1;
            }
            Console.WriteLine("Sesión iniciada: " + string.Join(" ", (object[])datos));

            DataTable empleados = Leer(appServer);
            // Clone copies the columns but no rows, so the packet holds only the new row; with 3
            // rows read, its ID is 4.
            DataTable nuevo = empleados.Clone();
            nuevo.Rows.Add(empleados.Rows.Count + 1, "Nuevo Empleado", 2000);
            var paquete = new MemoryStream();
            // The schema travels with the data so the reader on the other side can rebuild the
            // columns' types.
            nuevo.WriteXml(paquete, XmlWriteMode.WriteSchema);
            object owner = null;
            int errores;
            appServer.AS_ApplyUpdates("EMPLEADOS", paquete.ToArray(), 0, out errores, ref owner);
            Console.WriteLine("Fila agregada: " + string.Join(" | ", nuevo.Rows[0].ItemArray) + " (errores: " + errores + ")");
            // Read again only to print the table with the new row.
            Leer(appServer);

            cliente.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM EMPLEADOS" }, out datos, out error);
            Console.WriteLine("Empleados: " + ((object[])datos)[0]);
            parei.Dispose();
            return 0;
        }

        static DataTable Leer(Midas.IAppServer appServer)
        {
            object parametros = DBNull.Value;
            object owner = null;
            int filas;
            var tabla = new DataTable();
            // A count of -1 and DBNull parameters ask for every row, as the tests expect of
            // AS_GetRecords.
            tabla.ReadXml(new MemoryStream((byte[])appServer.AS_GetRecords("EMPLEADOS", -1, out filas, 0, null, ref parametros, ref owner)));
            Console.WriteLine("EMPLEADOS (" + filas + " filas):");
            foreach (DataRow fila in tabla.Rows)
            {
                Console.WriteLine("  " + string.Join(" | ", fila.ItemArray));
            }
            return tabla;
        }
    }
}
