using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace KAcSmovcBD.Tests
{
    // A loopback hop to the server that can stop handing on the replies of its first connection:
    // a network that loses the reply after the server has acted on the call.
    class RedIntermedia : IDisposable
    {
        public readonly int Puerto;
        public volatile bool PerderRespuestas;
        readonly TcpListener oyente = new TcpListener(IPAddress.Loopback, 0);

        public RedIntermedia(int puertoServidor)
        {
            oyente.Start();
            // Port 0 lets the OS choose a free loopback port, which is read back here.
            Puerto = ((IPEndPoint)oyente.LocalEndpoint).Port;
            Task.Run(async () =>
            {
                // Only the first accepted connection can lose replies. Later connections pass
                // everything through.
                for (bool primera = true; ; primera = false)
                {
                    TcpClient cliente = await oyente.AcceptTcpClientAsync();
                    TcpClient servidor = new TcpClient();
                    await servidor.ConnectAsync("localhost", puertoServidor);
                    _ = cliente.GetStream().CopyToAsync(servidor.GetStream());
                    // Requests always pass. Replies are still read when dropped, so the server's
                    // writes never stall on a full socket.
                    _ = Pasar(servidor.GetStream(), cliente.GetStream(), primera);
                }
            });
        }

        async Task Pasar(Stream desde, Stream hacia, bool primera)
        {
            byte[] buffer = new byte[8192];
            int leidos;
            while ((leidos = await desde.ReadAsync(buffer)) > 0)
            {
                if (!(primera && PerderRespuestas))
                {
                    await hacia.WriteAsync(buffer.AsMemory(0, leidos));
                }
            }
        }

        public void Dispose()
        {
            oyente.Stop();
        }
    }
}
