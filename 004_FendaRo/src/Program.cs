/*
 * Entry point that wires the video service together and runs it until it finishes. A console-only
 * logger covers configuration loading and setup, which come first because every component receives
 * the loaded configuration. The logger is then rebuilt with the configured level and a rolling
 * file sink. The call to RunServerAsync is waited on synchronously, and the lifecycle object is
 * disposed and the logger flushed afterwards, even if the run throws.
 */
using Serilog;
using Serilog.Events;

namespace FendaRo
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // No minimum level is set on this bootstrap logger, so Serilog's default of
            // Information applies and Debug messages are dropped during startup.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.Async(writeTo => writeTo.Console())
                .CreateLogger();

            var configurationLoader = new ConfigurationLoader();
            var configuration = configurationLoader.LoadConfiguration(args);
            // Filling must follow loading, so that non-positive network values are replaced before
            // any component below reads them.
            configurationLoader.FillMissingConfigurationsIfAny(configuration);

            var videoSetup = new VideoSetup(configuration);
            videoSetup.Install();

            var pipesManager = new NamePipesHandler(configuration);
            var garbageCleaner = new GarbageCleaner(configuration);
            var serviceLifecycle = new ServiceLifecycle(configuration);
            var recordingSessionManager = new RecordingSessionManager();
            var videoCreator = new VideoCreator(configuration);

            var videoRecorder = new VideoRecorder(configuration, garbageCleaner, serviceLifecycle, recordingSessionManager);
            var messageHandler = new VideoProcessor(configuration, videoCreator, videoRecorder, garbageCleaner, recordingSessionManager);
            var videoMessageBus = new VideoMessageBus(videoProcessor: messageHandler, serviceLifecycle: serviceLifecycle);
            var videoService = new VideoService(videoMessageBus, serviceLifecycle, pipesManager, configuration);

            // Flushing the bootstrap logger before Log.Logger is replaced keeps messages still
            // queued in its async sink from being lost.
            Log.CloseAndFlush();

            // The log level and rolling interval are stored as integers and cast back to Serilog
            // enums; with the defaults this gives Debug and daily files. SaveLogsForXDays becomes
            // the number of rolled files kept, not a day count.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Is((LogEventLevel)configuration.Log.LogLevel)
                .WriteTo.Async(writeTo => writeTo.Console(
                        restrictedToMinimumLevel: (LogEventLevel)configuration.Log.LogLevel))
                .WriteTo.Async(writeTo => writeTo.File(
                        path: configuration.Log.LogFilePath,
                        restrictedToMinimumLevel: (LogEventLevel)configuration.Log.LogLevel,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", // Default Template
                        rollingInterval: (RollingInterval)configuration.Log.ManageLogsBy,
                        retainedFileCountLimit: configuration.Log.SaveLogsForXDays,
                        fileSizeLimitBytes: 1L * 1024 * 1024 * 1024) // 1 GB
                    ).CreateLogger();


            try
            {
                // Wait() blocks Main until the server task ends and rethrows any failure wrapped
                // in an AggregateException.
                videoService.RunServerAsync().Wait();
            }
            finally
            {
                // Dispose releases the token source and the semaphore; it does not call Stop
                // first.
                serviceLifecycle.Dispose();
                Log.CloseAndFlush();
            }
        }
    }
}
