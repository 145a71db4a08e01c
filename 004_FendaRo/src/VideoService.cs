/*
 * Runs the service's client loop until the lifecycle token is cancelled. It waits for a client on
 * the named pipes and forwards each message from the message pipe to the bus. Alongside, it logs
 * background faults reported by the bus. A session ends when the message reader stops or the token
 * is cancelled; the pipes are then disconnected, and the bus is emptied and told to stop capture.
 * An inactivity timer sends Shutdown through the bus when no client connects in time. After the
 * loop, RunServerAsync waits for the bus's background tasks.
 */
using FendaRo.ComLib.Configuration;
using System.Threading;

namespace FendaRo
{
    public class VideoService
    {
        private VideoMessageBus VideoMessageBus { get; set; }
        private ServiceLifecycle ServiceLifecycle { get; set; }
        private NamePipesHandler NamePipesHandler { get; set; }
        private VideoServiceConfiguration Configuration { get; set; }
        private Timer InactivityTimer { get; set; }
        public VideoService(VideoMessageBus videoMessageBus, ServiceLifecycle serviceLifecycle,
            NamePipesHandler namePipesHandler, VideoServiceConfiguration configuration)
        {
            this.VideoMessageBus = videoMessageBus;
            this.ServiceLifecycle = serviceLifecycle;
            this.NamePipesHandler = namePipesHandler;
            Configuration = configuration;
            // Created disarmed; with an infinite period, each Change arms it for a single firing.
            this.InactivityTimer = new Timer(OnInactivityTimerElapsed,
                null, Timeout.Infinite, Timeout.Infinite);
        }

        private void OnInactivityTimerElapsed(object? state)
        {
            var message = new VideoMessage { MessageType = VideoMessageType.Shutdown };
            // Blocks the timer thread until the message is queued. Routing Shutdown stops the
            // lifecycle, which ends ListenToClients.
            this.VideoMessageBus.Send(message).Wait();
            Serilog.Log.Information("No clients connected. Timeout message sent.");
        }

        public async Task RunServerAsync()
        {
            Serilog.Log.Information("Service started.");
            // The first client gets ConnectionTimeout seconds; later waits use InactivityTimeout.
            this.InactivityTimer.Change(TimeSpan.FromSeconds(Configuration.App.ConnectionTimeout),
                Timeout.InfiniteTimeSpan);
            var token = this.ServiceLifecycle.CancellationToken;
            await ListenToClients(token);
            await this.VideoMessageBus.WaitForOnGoingTasks();
            Serilog.Log.Information("Service stopped.");
        }
        private async Task ListenToClients(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    Serilog.Log.Information("Waiting for a client to connect");
                    await NamePipesHandler.WaitForClientConnection(token);
                    Serilog.Log.Information("Client connected.");

                    using var sessionCts = CancellationTokenSource.CreateLinkedTokenSource(token);
                    var messageProcessing = ProcessClientMessages(sessionCts.Token);
                    var exceptionProcessing = ProcessClientExceptions(sessionCts.Token);
                    // Disarmed only once a client has connected, so the timer still runs while
                    // waiting.
                    this.InactivityTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    // The fault watcher logs each fault and keeps looping, so in practice the
                    // reader's end or a cancellation finishes this wait. WhenAny does not rethrow
                    // the finished task's exception.
                    await Task.WhenAny(exceptionProcessing, messageProcessing);
                    // Stops whichever loop is still running; it is not awaited.
                    sessionCts.Cancel();
                }
                catch (OperationCanceledException)
                {
                    Serilog.Log.Information("Shutdown gracefully");
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex.ToString());
                }
                finally
                {
                    NamePipesHandler.Disconnect();
                    // Capture is stopped after every disconnect, whatever the cause.
                    this.VideoMessageBus.EmptyAndStop();
                    //Wait to process clients messages
                    await Task.Delay(Configuration.App.DisconnectTimeout * 1000);
                    Serilog.Log.Information("Client disconnected.");

                    // Not re-armed during shutdown, so no Shutdown message is sent after the
                    // service is stopping.
                    if (!token.IsCancellationRequested)
                        this.InactivityTimer.Change(TimeSpan.FromSeconds(
                            Configuration.App.InactivityTimeout), Timeout.InfiniteTimeSpan);
                }
            }
        }

        private async Task ProcessClientMessages(CancellationToken token)
        {
            var messageStream = new VideoStream.MessageStreamHandler(NamePipesHandler.MessagePipe);
            try
            {
                while (!token.IsCancellationRequested)
                {
                    try {
                        var message = await messageStream.ReadMessage(token);
                        await this.VideoMessageBus.Send(message);
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        // A read error on a broken pipe ends the session; on a live pipe it is
                        // logged and reading goes on. The stream's end means the client left (on
                        // Linux IsConnected stays true after the peer closes).
                        if (!NamePipesHandler.MessagePipe.IsConnected || ex is VideoStream.IncompleteReadException) throw;
                        Serilog.Log.Error(ex.ToString());
                    }
                }
            }
            finally
            {
                messageStream?.Dispose();
            }
        }

        private async Task ProcessClientExceptions(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Throws the next background fault, which is logged; the loop then installs a
                    // fresh monitor. A cancellation escapes the filter and ends the loop.
                    await this.VideoMessageBus.PropagateExceptions(token);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    Serilog.Log.Error(ex.ToString());
                }
            }
        }
    }
}
