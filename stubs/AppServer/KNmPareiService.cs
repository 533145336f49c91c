// Stand-in for the application server's service: each answer is computed from the call's input
// and the database that Program.Start opened. A data packet is the UTF-8 XML of a DataTable
// written with its schema, sent as byte[].
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using KNmPareiBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    // Mono sends a fault's own reason only with IncludeExceptionDetailInFaults; without it every fault
    // reads as an internal error.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmPareiService : IKNmPareiWCF
    {
        /// <summary>
        /// The process's database; every session shares it, one call at a time.
        /// </summary>
        public static SqliteConnection Db;

        string usuario;
        string empresa;

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = "";
            if (Convert.ToInt64(Scalar("SELECT COUNT(*) FROM USUARIOS WHERE USUARIO = ? AND CLAVE = ?", pDataIN[0], pDataIN[1])) == 0)
            {
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { usuario, DateTime.Now };
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Run(() => Command("INSERT INTO SALIDAS (PROGRAMA, USUARIO, FECHA) VALUES (?, ?, ?)", pStCodProg, usuario, DateTime.Now).ExecuteNonQuery());
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(codigo => Scalar("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", codigo) ?? "").ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return Run(() =>
            {
                Command("INSERT INTO RMT (USUARIO, EMPRESA, DATOS) VALUES (?, ?, ?)", usuario, empresa, string.Join(";", pDataIN)).ExecuteNonQuery();
                return Convert.ToInt32(Command("SELECT last_insert_rowid()").ExecuteScalar());
            });
        }

        /// <summary>
        /// pDataIN is the statement followed by its parameters. A query gives the values of every
        /// row, row after row; any other statement gives the rows it affected.
        /// </summary>
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = new object[0];
            pStError = "";
            try
            {
                pDataOUT = Run(() =>
                {
                    using (var reader = Command((string)pDataIN[0], pDataIN.Skip(1).ToArray()).ExecuteReader())
                    {
                        var valores = new System.Collections.Generic.List<object>();
                        while (reader.Read())
                        {
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                valores.Add(reader.IsDBNull(i) ? null : reader.GetValue(i));
                            }
                        }
                        if (reader.FieldCount == 0)
                        {
                            valores.Add(reader.RecordsAffected);
                        }
                        return valores.ToArray();
                    }
                });
                return 0;
            }
            catch (FaultException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            DataTable table = Fill(ProviderName, string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Quote(ProviderName) : CommandText, Valores(Params));
            while (Count >= 0 && table.Rows.Count > Count)
            {
                table.Rows.RemoveAt(Count);
            }
            RecsOut = table.Rows.Count;
            return Packet(table);
        }

        /// <summary>
        /// Inserts the rows of the Delta packet into the provider's table; returns null when none
        /// failed, else the errors' texts.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            var delta = new DataTable();
            delta.ReadXml(new MemoryStream((byte[])Delta));
            Run(() =>
            {
                using (var adapter = new SqliteDataAdapter("SELECT * FROM " + Quote(ProviderName), Db))
                using (new SqliteCommandBuilder(adapter))
                {
                    adapter.ContinueUpdateOnError = true;
                    return adapter.Update(delta);
                }
            });
            string[] errores = delta.GetErrors().Select(row => row.RowError).ToArray();
            ErrorCount = errores.Length;
            return ErrorCount == 0 ? null : string.Join("\n", errores);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            object[] valores = Valores(Params);
            Run(() => Command(CommandText, valores).ExecuteNonQuery());
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return Packet(Fill("Tablas", "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return Packet(Fill(ProviderName, "SELECT name, type FROM pragma_table_info(?)", ProviderName));
        }

        /// <summary>
        /// The rows whose first column equals Row.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            string clave = (string)Scalar("SELECT name FROM pragma_table_info(?) WHERE cid = 0", ProviderName);
            return Packet(Fill(ProviderName, "SELECT * FROM " + Quote(ProviderName) + " WHERE " + Quote(clave) + " = ?", Row));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return string.Join(";", Data);
        }

        void Sesion()
        {
            if (usuario == null)
            {
                throw new FaultException("No hay una sesión iniciada: llame primero a ProgramLogin");
            }
        }

        /// <summary>
        /// A Midas parameter: an object[] or one value. The single "" that KNmParei sends for
        /// DBNull means none.
        /// </summary>
        static object[] Valores(object parametros)
        {
            object[] valores = parametros as object[] ?? new[] { parametros };
            return valores.Length == 1 && "".Equals(valores[0]) ? new object[0] : valores;
        }

        /// <summary>
        /// Runs one piece of database work at a time; an SQL error goes back as a fault with its text.
        /// </summary>
        static T Run<T>(Func<T> trabajo)
        {
            try
            {
                lock (Db)
                {
                    return trabajo();
                }
            }
            catch (SqliteException ex)
            {
                throw new FaultException(ex.Message);
            }
        }

        static SqliteCommand Command(string sql, params object[] valores)
        {
            var command = new SqliteCommand(sql, Db);
            foreach (object valor in valores)
            {
                command.Parameters.Add(new SqliteParameter { Value = valor });
            }
            return command;
        }

        static object Scalar(string sql, params object[] valores)
        {
            return Run(() => Command(sql, valores).ExecuteScalar());
        }

        static DataTable Fill(string nombre, string sql, params object[] valores)
        {
            var table = new DataTable(nombre);
            Run(() => new SqliteDataAdapter(Command(sql, valores)).Fill(table));
            return table;
        }

        static byte[] Packet(DataTable table)
        {
            var stream = new MemoryStream();
            table.WriteXml(stream, XmlWriteMode.WriteSchema);
            return stream.ToArray();
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
