/*
 * Runs the KactusAppServer executable under mono on a loopback port and captures everything it
 * prints. Construction returns once the server prints its listening line. Dispose closes the
 * server's standard input, which ends its read and aborts its host. The int constructor reuses a
 * known port so a test can restart the server at the same address.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace KAcSmovcBD.Tests
{
    // Starts the stand-in Kactus application server with mono on a loopback port, and stops it.
    class ServidorKactus : IDisposable
    {
        public readonly int Puerto;
        readonly Process proceso;
        readonly StringBuilder salida = new StringBuilder();

        public ServidorKactus(params string[] usuarios) : this(PuertoLibre(), usuarios)
        {
        }

        public ServidorKactus(int puerto, params string[] usuarios)
        {
            Puerto = puerto;
            DirectoryInfo salidaPruebas = new DirectoryInfo(AppContext.BaseDirectory);
            // If the test output is root/tests/bin/Debug/X, four Parent steps reach root, and the
            // parent name Debug picks the server's Debug build under net48.
            string exe = Path.Combine(salidaPruebas.Parent.Parent.Parent.Parent.FullName,
                                      "stubs/KactusAppServer/bin", salidaPruebas.Parent.Name, "net48/KactusAppServer.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono") { RedirectStandardInput = true, RedirectStandardOutput = true };
            info.ArgumentList.Add(exe);
            info.ArgumentList.Add(puerto.ToString());
            foreach (string usuario in usuarios)
            {
                info.ArgumentList.Add(usuario);
            }

            ManualResetEventSlim escuchando = new ManualResetEventSlim();
            proceso = Process.Start(info);
            // The handler is attached before BeginOutputReadLine so that no early line, above all
            // "Escuchando", is missed; salida is locked because the handler runs on another thread
            // while Salida is read.
            proceso.OutputDataReceived += (sender, e) =>
            {
                lock (salida)
                {
                    salida.AppendLine(e.Data);
                }
                if (e.Data != null && e.Data.StartsWith("Escuchando"))
                {
                    escuchando.Set();
                }
            };
            proceso.BeginOutputReadLine();
            if (!escuchando.Wait(TimeSpan.FromSeconds(60)))
            {
                Dispose();
                throw new Exception("The stand-in server did not start: " + Salida);
            }
        }

        public string Salida
        {
            get
            {
                lock (salida)
                {
                    return salida.ToString();
                }
            }
        }

        /// <summary>
        /// Port 0 makes the OS choose a free port, which is released right away so the server can
        /// bind it.
        /// </summary>
        public static int PuertoLibre()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return puerto;
        }

        public void Dispose()
        {
            proceso.StandardInput.Close();
            if (!proceso.WaitForExit(10000))
            {
                proceso.Kill();
            }
            // The parameterless wait also waits for the asynchronous output handlers to finish, so
            // Salida is complete after Dispose.
            proceso.WaitForExit();
        }
    }
}
