/*
 * Connects a KNmRecot to the application server named on the command line and logs in with the
 * given user and password. It then selects company "01", creates an empleados table, inserts two
 * rows through the IAppServer view, prints every row read back and prints the server's date. A
 * refused login or any COMException prints its message and exits with 1, and Dispose runs in the
 * finally block on every path.
 */
using System;
using System.Runtime.InteropServices;
using KNmRecotBD;

namespace Example
{
    /// <summary>
    /// Does the part of the desktop client that would create KNmRecotBD.KNmRecot through COM:
    /// connects, logs in, uses the object as IKNmRecot and as Midas.IAppServer, and disposes of it.
    /// mono Example.exe <host> <port> <user> <password>
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            KNmRecot recot = new KNmRecot();
            // Both variables are views of the same object, so the session opened through IKNmRecot
            // also serves the AS_ calls.
            IKNmRecot servidor = recot;
            Midas.IAppServer appServer = recot;
            try
            {
                servidor.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) != 0)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                servidor.AsignaEmpresa(new object[] { "01" });
                servidor.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS empleados(codigo, nombre)" }, out datos, out error);
                int errores;
                object owner = null;
                // Each inner object[] is one row, inserted in the order given.
                appServer.AS_ApplyUpdates("empleados", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out errores, ref owner);
                int filas;
                object parametros = DBNull.Value;
                // A Count of -1 asks for all rows, and a null CommandText reads the whole table,
                // as AS_GetRecords_DevuelvenLasFilasEnviadas also does.
                foreach (object[] fila in (object[])appServer.AS_GetRecords("empleados", -1, out filas, 0, null, ref parametros, ref owner))
                {
                    Console.WriteLine(string.Join(" ", fila));
                }
                Console.WriteLine(servidor.BuscarFechaServidor());
                return 0;
            }
            catch (COMException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                recot.Dispose();
            }
        }
    }
}
