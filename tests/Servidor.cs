using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace KNmRecotBD.Tests
{
    /// <summary>
    /// Runs the stand-in server of stubs/AppServer as its own process under mono on a free loopback
    /// port, with the account ana=clave, and kills it at the end.
    /// </summary>
    public class Servidor : IDisposable
    {
        public readonly string Puerto;
        private Process proceso;
        // Keeps every session open until the stand-in is killed: Mono's listener can lose a client
        // that connects while another session of the same listener is being closed.
        private readonly List<KNmRecot> abiertos = new List<KNmRecot>();

        public Servidor()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Reiniciar("ana=clave");
        }

        public void Reiniciar(params string[] cuentas)
        {
            Detener();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/AppServer/bin/Debug/net48/AppServer.exe");
            proceso = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Puerto + " " + string.Join(" ", cuentas))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            proceso.StandardOutput.ReadLine();
        }

        public void Detener()
        {
            if (proceso != null && !proceso.HasExited)
            {
                proceso.Kill();
                proceso.WaitForExit();
            }
            abiertos.Clear();
        }

        /// <summary>Does what the client does: new KNmRecot and Set_Appserver.</summary>
        public KNmRecot Nuevo()
        {
            KNmRecot recot = new KNmRecot();
            recot.Set_Appserver("localhost", Puerto);
            abiertos.Add(recot);
            return recot;
        }

        /// <summary>Nuevo, then ProgramLogin.</summary>
        public KNmRecot Conectar(string usuario = "ana", string clave = "clave")
        {
            KNmRecot recot = Nuevo();
            object datos;
            string error;
            Assert.Equal(0, recot.ProgramLogin(new object[] { usuario, clave }, out datos, out error));
            return recot;
        }

        public void Dispose()
        {
            Detener();
        }
    }
}
