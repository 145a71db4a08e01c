/*
 * Opens an inbound, byte-mode named pipe server under the configured name and waits asynchronously
 * for a client to connect. Each wait creates a new pipe object and replaces MessagePipe.
 * Disconnect ends and disposes the current pipe only while a client is connected.
 */
using FendaRo.ComLib.Configuration;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace FendaRo
{
    public class NamePipesHandler
    {
        public NamedPipeServerStream MessagePipe { get; private set; }
        private VideoServiceConfiguration Configuration { get; set; }

        public NamePipesHandler(VideoServiceConfiguration configuration)
        {
            Configuration = configuration;
        }

        public async Task WaitForClientConnection(CancellationToken token)
        {
            MessagePipe = new NamedPipeServerStream(
                Configuration.Network.MessagePipeName,
                PipeDirection.In,
                NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous);

            // Cancelling the token ends the wait with an OperationCanceledException.
            await MessagePipe.WaitForConnectionAsync(token);
        }

        public void Disconnect()
        {
            // Calling Disconnect before any wait has started does nothing.
            if (MessagePipe == null)  return;

            if (MessagePipe.IsConnected)
            {
                MessagePipe.Disconnect();
                MessagePipe.Dispose();
            }
        }
    }
}
