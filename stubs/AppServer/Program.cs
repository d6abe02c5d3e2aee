// Stand-in for the application server, which is not part of this code. It hosts the session
// contract on net.tcp://localhost:<port>/IKNmRecotWCF and computes every answer from what the
// caller sends and from one in-memory SQLite database shared by all sessions.
// mono AppServer.exe <port> <user>=<password> [<user>=<password> ...]
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery;
using KNmRecotBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKNmRecotWCF
    {
        private static Dictionary<string, string> cuentas = new Dictionary<string, string>();
        private static SqliteConnection baseDatos;
        private string usuario;
        private object empresa;

        public static void Main(string[] args)
        {
            for (int i = 1; i < args.Length; i++)
            {
                string[] cuenta = args[i].Split(new char[] { '=' }, 2);
                cuentas[cuenta[0]] = cuenta[1];
            }
            baseDatos = new SqliteConnection("Data Source=:memory:");
            baseDatos.Open();
            Leer("CREATE TABLE programas(codigo, ruta)", new object[0], -1);
            Leer("CREATE TABLE salidas(programa, usuario)", new object[0], -1);
            ServiceHost host = new ServiceHost(typeof(Servidor));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmRecotWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + args[0] + "/IKNmRecotWCF");
            KnownTypesBehavior.Apply(endpoint.Contract);
            // Mono's net.tcp listener stops accepting at the lower of these two limits (10 by default),
            // and the tests keep more sessions open than that.
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1000, MaxConcurrentCalls = 1000 });
            host.Open();
            Console.WriteLine("Servidor escuchando en " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Runs sql with parametros bound in order to its ? marks and returns at most maximo rows
        /// (maximo &lt; 0: all), each an object[] in which a database NULL is null.
        /// </summary>
        private static object[] Leer(string sql, object[] parametros, int maximo)
        {
            List<object> filas = new List<object>();
            lock (baseDatos)
            {
                using (SqliteCommand comando = new SqliteCommand(sql, baseDatos))
                {
                    foreach (object parametro in parametros)
                    {
                        comando.Parameters.Add(new SqliteParameter { Value = parametro });
                    }
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        while (filas.Count != maximo && lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(Array.ConvertAll(fila, v => v is DBNull ? null : v));
                        }
                    }
                }
            }
            return filas.ToArray();
        }

        private static object[] Resto(object[] datos)
        {
            object[] resto = new object[datos.Length - 1];
            Array.Copy(datos, 1, resto, 0, resto.Length);
            return resto;
        }

        private static string Tabla(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        private static object[] Columnas(string tabla)
        {
            return Array.ConvertAll(Leer("PRAGMA table_info(" + Tabla(tabla) + ")", new object[0], -1), c => ((object[])c)[1]);
        }

        private void Sesion()
        {
            if (usuario == null)
            {
                throw new FaultException("Debe ingresar con ProgramLogin antes de usar el servidor");
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            List<object> errores = new List<object>();
            foreach (object fila in (object[])Delta)
            {
                object[] valores = (object[])fila;
                try
                {
                    Leer("INSERT INTO " + Tabla(ProviderName) + " VALUES (" + string.Join(", ", Array.ConvertAll(valores, v => "?")) + ")", valores, -1);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            try
            {
                object[] filas = CommandText == ""
                    ? Leer("SELECT * FROM " + Tabla(ProviderName), new object[0], Count)
                    : Leer(CommandText, Params, Count);
                RecsOut = filas.Length;
                return filas;
            }
            catch (SqliteException ex)
            {
                throw new FaultException(ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            object[] nombres = Leer("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0], -1);
            return string.Join(",", Array.ConvertAll(nombres, n => ((object[])n)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            object[] filas = Leer("SELECT * FROM " + Tabla(ProviderName) + " WHERE " + Tabla((string)Columnas(ProviderName)[0]) + " = ?", new object[] { Row }, 1);
            return filas.Length == 0 ? null : filas[0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Leer(CommandText, (object[])Params, -1);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string clave;
            if (cuentas.TryGetValue((string)pDataIN[0], out clave) && clave == (string)pDataIN[1])
            {
                usuario = (string)pDataIN[0];
                pDataOUT = new object[] { usuario };
                pStError = null;
                return 0;
            }
            pDataOUT = null;
            pStError = "Usuario o clave no validos: " + pDataIN[0];
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            List<object> datos = new List<object> { usuario, empresa };
            datos.AddRange(pDataIN);
            pDataOUT = datos.ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Leer("INSERT INTO salidas VALUES (?, ?)", new object[] { pStCodProg, usuario }, -1);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = Array.ConvertAll(pArrPrograma, codigo =>
            {
                object[] filas = Leer("SELECT ruta FROM programas WHERE codigo = ?", new object[] { codigo }, 1);
                return filas.Length == 0 ? null : ((object[])filas[0])[0];
            });
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            try
            {
                pDataOUT = Leer((string)pDataIN[0], Resto(pDataIN), -1);
                pStError = null;
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
