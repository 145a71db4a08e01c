using FendaRo.ComLib.Configuration;
using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using FendaRo.VideoStream;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Rendering;
using DrareRix.Internal;

namespace DrareRix.MediaCapture
{
    /// <summary>
    /// Owns the capture side of the video service link: a message pipe client it connects to, an
    /// image pipe server it hosts, and a fixed pool of native buffers shared between GPU readbacks
    /// and the sender thread.
    /// </summary>
    internal class ScreenCapturer
    {
        private const string LOG_PREFIX = "[SCRN_CPTR]";

        /// <summary>
        /// Hidden so every instance is built with a configuration; the pools and pipe names all
        /// depend on it.
        /// </summary>
        private ScreenCapturer() { }

        public ScreenCapturer(VideoServiceConfiguration configuration)
        {
            Configuration = configuration;
            CancellationTokenSource = new CancellationTokenSource();
            INativePipeClient pipeClient = TorritroUnityManager.TorritroInterfaceFactory.CreateINativePipeClient();
            MessageStream = new CustomNamedPipeClientStream(pipeClient, ".", Configuration.Network.MessagePipeName, PipeDirection.Out, PipeOptions.Asynchronous);
            MessageStreamHandler = new MessageStreamHandler(MessageStream);
            MessageQueue = new ConcurrentQueue<FendaRo.VideoMessage>();
            CommandBuffer = new CommandBuffer();

            Semaphore = TorritroUnityManager.TorritroInterfaceFactory.CreateINativeSemaphore();
            if (Semaphore != null)
            {
                // Named with the instance-suffixed configuration name so the recorder process and
                // this capturer share one count-one semaphore; a missing semaphore is fatal
                // because StopCapture relies on it.
                Semaphore.Initialize(1, 1, Configuration.Network.PipeConnectionSemaphore);
            }
            else
            {
                throw new Exception("Failed to initialize INativeSemaphore");
            }

            CommandBuffer.name = "Screen Capture";
            FrameQueue = new ConcurrentQueue<VideoFrame>();
            // If this count changes please ensure the GPUReadAndSendFrame is 'safe enough' to dispose and return backing memory.
            ImagePool = new NativeArrayPool<byte>(ImageSize, Allocator.Persistent, 10, Configuration.App.MaxImageCapacity);
            // Connection runs in the background so the constructor returns at once;
            // OnCaptureInitialized must be assigned before the first attempt completes, about one
            // second plus the retry wait later.
            ConnectToServer().Forget();
        }

        public Action OnCaptureInitialized { get; set; }

        public int CurrentVideoFrameNumber { get; private set; }

        private bool IsInitialized { get; set; }

        /// <summary>
        /// Bytes per frame, for example 1280 * 720 * 3 = 2,764,800 with the default settings; every
        /// pooled buffer and the sender buffer use this size.
        /// </summary>
        private int ImageSize => Configuration.Video.Width * Configuration.Video.Height * Configuration.Video.PixelBytes;

        /// <summary>
        /// Seconds between captures, for example 1 / 30 ≈ 0.0333 at the default frame rate.
        /// </summary>
        private float CaptureInterval => 1.0f / Configuration.Video.FrameRate;

        private float TimeSinceLastCapture { get; set; }

        private bool IsCapturing { get; set; }

        private bool HasFirstPipeCreated { get; set; }

        private bool HasCleaned { get; set; }

        private int ConnectionNumber { get; set; }

        private bool IsWaitingForConnection { get; set; }

        private VideoServiceConfiguration Configuration { get; set; }

        private CustomNamedPipeClientStream MessageStream { get; set; }

        private INativePipeServer ImageStream { get; set; }

        private MessageStreamHandler MessageStreamHandler { get; set; }

        private ConcurrentQueue<FendaRo.VideoMessage> MessageQueue { get; set; }

        private ConcurrentQueue<VideoFrame> FrameQueue { get; set; }

        private CancellationTokenSource CancellationTokenSource { get; set; }

        private NativeArrayPool<byte> ImagePool { get; set; }

        private CommandBuffer CommandBuffer { get; set; }

        private INativeSemaphore Semaphore { get; set; }

        private Task ImageTask { get; set; }

        private async Task ConnectToServer()
        {
            try
            {
                await ConnectAsync();
                // Set only after the message pipe connects, so UpdateFrames and
                // SendMessageImmediate stay inert until then.
                IsInitialized = true;
                RunParallelProcessing();
            }
            catch (OperationCanceledException)
            {
                TorritroLogManager.LogVerbose(LOG_PREFIX + " Cancelled gracefully.");
                CleanUp();
            }
            catch (Exception exception)
            {
                TorritroLogManager.LogError(LOG_PREFIX + " Failed to connect to video service.", exception.ToString());
                CleanUp();
            }
        }

        private async Task ConnectAsync()
        {
            int attempt = 0;
            // Small arbitrary delay to stop conflicts when initializing recorder
            await Task.Delay(1000).ConfigureAwait(false);
            // With the defaults this gives up after 60 failed attempts, each waiting 1000 ms and
            // then up to 60000 ms for the pipe.
            while (attempt < Configuration.Network.MaxReconnectionAttempts)
            {
                try
                {
                    await Task.Delay(Configuration.Network.WaitBetweenConnectionTries, CancellationTokenSource.Token).ConfigureAwait(false);
                    MessageStream.Connect(Configuration.Network.PipeConnectionTimeout);
                    TorritroLogManager.LogInfo($"{LOG_PREFIX} connected to video service!");

                    if (OnCaptureInitialized != null)
                    {
                        UnityScripts.TorritroUnityMainThreadDispatcher.Enqueue(OnCaptureInitialized);
                        break;
                    }
                    else
                    {
                        // Cancelling first makes the catch below rethrow at once instead of
                        // retrying, since without the callback nothing would ever start capture.
                        CancellationTokenSource.Cancel();
                        throw new Exception($"{LOG_PREFIX} OnCaptureInitialized is null! Can not continue");
                    }
                }
                catch (Exception exception)
                {
                    attempt++;
                    TorritroLogManager.LogWarning($"{LOG_PREFIX} Attempt '{attempt}' to connect video service failed. Retrying... (exe: {exception})");
                    // Rethrowing here sends ConnectToServer into CleanUp;
                    // OperationCanceledException from the delay is logged as a graceful cancel
                    // instead.
                    if (attempt >= Configuration.Network.MaxReconnectionAttempts || CancellationTokenSource.IsCancellationRequested)
                    {
                        TorritroLogManager.LogError($"{LOG_PREFIX} Connect finally failed or canceled and will not start!");
                        throw;
                    }
                }
            }
        }

        private void RunParallelProcessing()
        {
            // Dequeue those messages on another thread in view not to affect our main game thread performance.
            Task.Factory.StartNew(DequeueAndProcessMessagesAsync, CancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default).Forget();
            (ImageTask = Task.Factory.StartNew(DequeueAndProcessImagesAsync, CancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap()).Forget();
        }

        internal void UpdateFrames(float unscaledDeltaTime)
        {
            if (!IsInitialized || !IsCapturing)
                return;

            // Unscaled time keeps the capture rate independent of game time scale and pauses.
            TimeSinceLastCapture += unscaledDeltaTime;

            // At most one frame is captured per update, so a long frame is caught up over later
            // updates rather than in a burst.
            if (TimeSinceLastCapture >= CaptureInterval)
            {
                CurrentVideoFrameNumber++;
                CaptureAndStretchFrame();
                // Subtracting rather than resetting keeps the leftover time, so the average rate
                // holds at the configured frame rate.
                TimeSinceLastCapture -= CaptureInterval;
            }
        }

        private void CaptureAndStretchFrame()
        {
            CommandBuffer.Clear();
            RenderTexture screenRenderTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
            // Blit the screen into a render texture
            CommandBuffer.Blit(BuiltinRenderTextureType.CurrentActive, screenRenderTexture);

            RenderTexture targetRenderTexture = RenderTexture.GetTemporary(Configuration.Video.Width, Configuration.Video.Height, 0, RenderTextureFormat.ARGB32);
            // Set the target render texture as the active render target
            CommandBuffer.SetRenderTarget(targetRenderTexture);

            // Blit the source render texture onto the target render texture while stretching the image to fit
            CommandBuffer.Blit(screenRenderTexture, targetRenderTexture);
            Graphics.ExecuteCommandBuffer(CommandBuffer);

            // The screen copy can be released once the command buffer has run; the scaled target
            // stays alive until the readback callback releases it.
            RenderTexture.ReleaseTemporary(screenRenderTexture);

            // Captured into a local so the callback reports the frame number of this capture, not
            // the one current when the readback completes.
            int currentFrame = CurrentVideoFrameNumber;
            NativeArray<byte>? image = ImagePool.Rent();
            if (image == null)
            {
                TorritroLogManager.LogVerbose($"{LOG_PREFIX} Image pool is full. Skipping frame.");
                RenderTexture.ReleaseTemporary(targetRenderTexture);
                // When all pooled buffers are out the frame is dropped, but the frame number has
                // already advanced, so the receiver sees a gap.
                return;
            }
            NativeArray<byte> imageBytes = image.Value; // struct - copy
            AsyncGPUReadback.RequestIntoNativeArray(ref imageBytes, targetRenderTexture, 0, TextureFormat.RGB24, (request) =>
            {
                GPUReadAndSendFrame(in request, in imageBytes, currentFrame, targetRenderTexture);
            });
        }

        /// <remarks> As we take a native array and request a texture transfer to its memory, the handshake between two wipes out the managed memory of the native array that it points to.
        /// If we call Dispose on NativeArray it, also wipes out the handshake memory we have. And create unacceptable overhead for the memory allocation. That's why we borrow our native memory(imageBytes) from a pool
        /// and request a texture transfer to copy over there.This is a unique case which we have to handle it manually and return it back to the shared pool. So failure to correctly return a borrowed item is a bug.
        /// As we have a maximum limited pool your memory requirement will always be constant or less than this for this logic. 
        /// Be careful if you are copying this logic to another place and, releasing the native arrays should not be done as there will be a leak! Just borrowed or copied arrays allowed.
        /// (Memory copusumption will be 30-40 megabytes for now.)
        private void GPUReadAndSendFrame(in AsyncGPUReadbackRequest request, in NativeArray<byte> imageBytes, int frame, RenderTexture renderTexture)
        {
            RenderTexture.ReleaseTemporary(renderTexture);

            // Readbacks finishing after StopCapture or with an error hand their buffer straight
            // back, since nothing downstream will return it.
            if (!IsCapturing || request.hasError)
            {
                ImagePool.Return(imageBytes);
                return;
            }

            // From here the sender thread owns the buffer and returns it after writing.
            FrameQueue.Enqueue(new VideoFrame { Image = imageBytes, FrameNumber = frame });
        }

        private unsafe void PushImageToPipe(VideoFrame videoFrame, byte[] buffer)
        {
            // When we take a native array and request a texture transfer to its memory, the handshake between two wipes out the managed memory of the native array that it points to.
            IntPtr nativeArrayPtr = (IntPtr)NativeArrayUnsafeUtility.GetUnsafeBufferPointerWithoutChecks(videoFrame.Image);
            // Copies exactly ImageSize bytes, so the pooled buffer and the rented native array
            // must both be at least that size.
            System.Runtime.InteropServices.Marshal.Copy(nativeArrayPtr, buffer, 0, ImageSize);
            ImageStream?.Write(buffer, ImageSize);
        }

        private async Task DequeueAndProcessMessagesAsync()
        {
            while (!CancellationTokenSource.IsCancellationRequested)
            {
                // Messages drain in enqueue order, each write awaited before the next, so the
                // service receives them in the order SendMessage was called.
                while (MessageQueue.TryDequeue(out FendaRo.VideoMessage videoMessage))
                {
                    // Meant to stay blocking for low overhead
                    await MessageStreamHandler.WriteMessage(videoMessage).ConfigureAwait(false);
                    // Ensure resume happen on same thread.
                    await Task.Yield();
                }
                // Short poll interval keeps an idle queue cheap; cancellation ends the loop
                // through the delay throwing.
                await Task.Delay(10, CancellationTokenSource.Token).ConfigureAwait(false);
            }
        }

        private async Task DequeueAndProcessImagesAsync()
        {
            // We have to reuse a byte buffer to prevent unnecessary memory allocation and our memory bottle neck which slowed the entire process down to dramatical frame drops.
            byte[] pooledBuffer = new byte[ImageSize];
            while (!CancellationTokenSource.IsCancellationRequested)
            {
                // Our image stream is a writer, to be able to give out the token in constructor on image capture, we initialize it here.
                ConnectToImageStream();
                // Frames are sent before sleeping again, so a backlog drains without the 10 ms
                // pause between frames.
                if (FrameQueue.TryDequeue(out VideoFrame frame))
                {
                    try
                    {
                        PushImageToPipe(frame, pooledBuffer);
                    }
                    catch (Exception ex)
                    {
                        TorritroLogManager.LogError(ex.ToString());
                    }
                    finally
                    {
                        // Returned even when the write fails, otherwise the pool shrinks until
                        // every capture is skipped.
                        ImagePool.Return(frame.Image);
                    }
                    continue;
                }
                await Task.Delay(10, CancellationTokenSource.Token).ConfigureAwait(false);
            }
        }

        private void ConnectToImageStream()
        {
            // A pipe already exists until StopCapture disposes it, so this only builds a new one
            // after a stop or at start.
            if (ImageStream != null || CancellationTokenSource.IsCancellationRequested)
                return;

            CancellationTokenSource.Token.ThrowIfCancellationRequested();
            ImageStream = TorritroUnityManager.TorritroInterfaceFactory.CreateINativePipeServer();
            if (ImageStream != null)
            {
                // Each reconnection uses a new numbered name, starting at _0, so the service can
                // tell successive image pipes apart.
                ImageStream.Initialize($"{Configuration.Network.ImagePipeName}_{ConnectionNumber}", CancellationTokenSource.Token, 1u, 4096u, 4096u);
            }
            else
            {
                throw new Exception("Failed to initalize INativePipeServer");
            }
            // The first pipe leaves the semaphore as initialised; each later pipe releases the
            // unit taken by the preceding StopCapture.
            if (HasFirstPipeCreated)
                Semaphore?.Release();

            HasFirstPipeCreated = true;

            IsWaitingForConnection = true;
            // Blocks the sender thread until the service opens this pipe; no frames are sent
            // meanwhile.
            ImageStream.WaitForConnection();
            IsWaitingForConnection = false;

            ConnectionNumber++;
        }

        private void CleanImageQueue()
        {
            while (FrameQueue.TryDequeue(out VideoFrame frame))
                ImagePool.Return(frame.Image);
        }

        private void CleanMessageQueue()
        {
            // Pending messages are dropped, not sent; this includes highlight tags queued before a
            // stop.
            while (MessageQueue.TryDequeue(out _)) { }
        }

        /// <summary>
        /// VideoMessages are sent on another thread in view not to affect our main game thread performance. They are ordered properly.
        /// </summary>
        public void SendMessage(FendaRo.VideoMessage videoMessage)
        {
            MessageQueue.Enqueue(videoMessage);
        }

        /// <summary>
        /// Some messages are time sensitive and must be sent before the next frame capture. Like StartCapture and StopCapture.
        /// It has just the overhead SendMessage.Enquue + Task.Factory.StartNew + TryDequeu + WriteMessage.
        /// But this is somewhere 2-3 milliseconds happening once in a while. So it is OK, not worth mentioning.
        /// </summary>
        public void SendMessageImmediate(FendaRo.VideoMessage videoMessage, Action callback = null)
        {
            // Before connection or after cleanup the message is dropped but the callback still
            // runs, so callers that chain StartCapture or StopCapture still proceed.
            if (!IsInitialized || HasCleaned)
            {
                callback?.Invoke(); return;
            }

            MessageStreamHandler.WriteMessage(videoMessage)
            .ContinueWith((writeTask) =>
            {
                // Runs on a thread-pool thread, not the main thread, whether or not the write
                // succeeded.
                callback?.Invoke();
            });
        }

        public void StartCapture()
        {
            if (IsCapturing)
                return;

            IsCapturing = true;
        }

        public void StopCapture()
        {
            if (!IsCapturing)
                return;

            ClearCapture();
            // Wait until the server is waiting for next connection. So ensure a frame dispose is not missed!!
            Semaphore?.WaitOne(); // Failing or holding process not worth mentioning.
            ImageStream?.Disconnect();
            ImageStream?.Dispose();
            ImageStream = null;
        }

        private void ClearCapture()
        {
            CleanMessageQueue();
            CleanImageQueue();

            CurrentVideoFrameNumber = 0;
            TimeSinceLastCapture = 0;
            IsCapturing = false;
        }

        internal void CleanUp()
        {
            if (HasCleaned)
                return;

            try
            {
                // Cancelling asks both worker loops to stop; the sender thread is waited for, so the
                // image pipe and the frame it is pushing are out of use before disposal below.
                CancellationTokenSource.Cancel();
                if (ImageTask != null) Task.WaitAny(ImageTask);
                CancellationTokenSource?.Dispose();
            }
            catch (Exception ex)
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} CancellationTokenSource error! {ex}");
            }

            try
            {
                ClearCapture();
                ImageStream?.Dispose();
                Semaphore?.Dispose();
                MessageStreamHandler?.Dispose();
                MessageStream?.Dispose();
                ImagePool?.Dispose();
                CommandBuffer?.Dispose();
            }
            catch (Exception ex)
            {
                TorritroLogManager.LogError($"{LOG_PREFIX} ScreenCapture CleanUp error! {ex}");
            }

            // Set even if disposal threw, so a second call never disposes twice.
            HasCleaned = true;
        }
    }
}
