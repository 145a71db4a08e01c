/*
 * Cuts a highlight clip out of recorded segment files with FFmpeg, uploads it with an HTTP PUT,
 * and reports upload status to a configured API. CreateVideo first has JoinSegments concatenate
 * the segments into one temporary file. It then trims that file by frame range into
 * <highlightId>.mp4 in the videos folder, deletes the joined file and passes the clip to
 * UploadFileToS3. The upload step reports UPLOADING, retries the PUT with doubling delays, then
 * deletes the clip and reports UPLOADED. If the last attempt fails, it reports FAILED and throws.
 * Status reports are skipped whenever no app token is configured.
 */
using FFMpegCore;
using FFMpegCore.Enums;
using FendaRo.ComLib.Configuration;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace FendaRo
{
    public class VideoCreator
    {
        private VideoServiceConfiguration Configuration { get; set; }
        /// <summary>
        /// Counter behind the temporary join file names, which run JOIN-1, JOIN-2 and so on; it
        /// starts at 0 for each instance.
        /// </summary>
        private int TempVideoNumber { get; set; }

        public VideoCreator(VideoServiceConfiguration configuration) 
        { 
            Configuration = configuration;
        }

        public void UpdateVideoConfiguration(VideoServiceConfiguration configuration)
        {
            Log.Information("VideoCreator: UpdateVideoConfiguration");
            Configuration = configuration; 
        }

        /// <summary>
        /// Frame numbers count across the whole recording. The segments must be in segment-number
        /// order, because the first and last entries set the cut window; an empty collection makes
        /// First() throw. FFmpeg and upload failures propagate to the caller.
        /// </summary>
        public async Task CreateVideo(string highlightId, string uploadUrl, int startFrame, int endFrame, ICollection<VideoFileData> segments)
        {
            Log.Information($"Creating video: Hid: {highlightId}; " +
                $"StartFrame: {startFrame}; EndFrame: {endFrame}; " +
                $"Segments: {string.Join(", ", segments.Select(s => s.FilePath))}");

            var joinedSegmentsFilePath = await JoinSegments(segments);

            // Despite the variable's name, this value is frames per segment: seconds per segment
            // times frames per second. With the defaults that is 5 * 30 = 150 frames.
            float framesPerSec = Configuration.Video.CapturingTime * Configuration.Video.FrameRate;
            // Example: segments 4 to 6 give firstSegmentStart 4*150 = 600 and lastSegmentEnd
            // 6*150+150 = 1050.
            float firstSegmentStart = segments.First().SegmentNumber * framesPerSec;
            float lastSegmentEnd = segments.Last().SegmentNumber * framesPerSec + framesPerSec;

            // These offsets are in frames, relative to the start of the joined file. Example:
            // startFrame 700 and endFrame 1200 give 100 and min(600, 450) = 450, so the end is
            // clamped to the end of the last segment.
            float startSeekTime = startFrame - firstSegmentStart;
            float endSeekTime = Math.Min(endFrame - firstSegmentStart, lastSegmentEnd - firstSegmentStart);
            
            // Frame offsets become times by dividing by the frame rate: 100/30 is about 3.33 s and
            // 450/30 is 15 s.
            TimeSpan startTime = TimeSpan.FromSeconds((double)startSeekTime / Configuration.Video.FrameRate);
            TimeSpan endTime = TimeSpan.FromSeconds((double)endSeekTime / Configuration.Video.FrameRate);

            // The output overwrite flag below is true, so an existing clip with this name is
            // replaced.
            var outputFilePath = Path.Combine(Configuration.Directory.VideosFolderPath, highlightId + ".mp4");

            // Seek and EndSeek are set as input options, so only the chosen span of the joined
            // file is read, and the video stream is copied rather than re-encoded. With
            // throwOnError set, a failed run throws here, so the joined file is kept and no upload
            // starts.
            await FFMpegArguments
                .FromFileInput(joinedSegmentsFilePath, true, options =>
                    options
                        .WithHardwareAcceleration()
                        .WithFramerate(Configuration.Video.FrameRate)
                        .Seek(startTime)
                        .EndSeek(endTime)
                    )
                .OutputToFile(outputFilePath, true, options =>
                    options
                    .CopyChannel(Channel.Video)
                    .WithSpeedPreset(Speed.UltraFast)
                    .UsingThreads(Configuration.Video.VideoProcessingThreadsCount))
                .WithLogLevel(FFMpegLogLevel.Error)
                .NotifyOnError(e => Log.Error(e))
                .ProcessAsynchronously(throwOnError: true)
                .ConfigureAwait(false);

            Log.Information("Video created: " + outputFilePath);

            // The joined file is deleted only after a successful cut; the clip itself is deleted
            // later by the upload step, after a successful PUT.
            File.Delete(joinedSegmentsFilePath);
            await UploadFileToS3(highlightId, outputFilePath, uploadUrl).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes an FFmpeg concat list into the tmp folder, one "file '&lt;path&gt;'" line per
        /// segment in collection order. It then joins the segments into the videos folder by stream
        /// copy. The finally block removes the list file whether or not FFmpeg succeeds, while the
        /// joined file is left for the caller to delete.
        /// </summary>
        private async Task<string> JoinSegments(ICollection<VideoFileData> segments)
        {
            string[] fileList = segments
            .Select(segment => $"file '{segment.FilePath}'")
            .ToArray();

            // The pre-increment makes the first name JOIN-1.
            var fileName = $"JOIN-{++TempVideoNumber}";
            var joinedFileList = Path.Combine(Configuration.Directory.TmpFolderPath, fileName + ".txt");

            File.WriteAllLines(joinedFileList, fileList);

            try
            {
                var joinedSegmentsFilePath = Path.Combine(Configuration.Directory.VideosFolderPath, fileName + ".mp4");
                // The "-safe 0" argument lets the concat demuxer accept the listed paths as
                // written, including absolute ones.
                await FFMpegArguments
                .FromFileInput(joinedFileList, false, options => options.WithCustomArgument("-f concat -safe 0"))
                .OutputToFile(joinedSegmentsFilePath, true, options =>
                    options.CopyChannel(Channel.Video)
                )
                .NotifyOnError(e => Log.Error(e))
                .WithLogLevel(FFMpegLogLevel.Error)
                .ProcessAsynchronously(throwOnError: true)
                .ConfigureAwait(false);

                return joinedSegmentsFilePath;
            }
            finally
            {
                File.Delete(joinedFileList);
            }
        }

        /// <summary>
        /// Each non-success status and each exception uses up one attempt, and every attempt
        /// re-sends the whole file.
        /// </summary>
        private async Task UploadFileToS3(string highlightId, string filePath, string uploadUrl)
        {
            // Only the part of the URL before '?' is logged, which keeps the query string out of
            // the log.
            Log.Information($"UploadFileToS3: file: {highlightId}, FilePath: {filePath}, Url: {uploadUrl?.Split('?')[0]} -> Called!");
            // Declare a variable to store the API update url
            var updateUrl = Configuration.Network.ApiUpdateUploadUrl;
            await UpdateUploadStatus(highlightId, updateUrl, VideoUploadStatus.UPLOADING).ConfigureAwait(false);

            // Perform the upload using HttpClient

            int exponentialBackoffDelay = Configuration.Network.VideoUploadExpoInitialBackoffDelay;
            // With the defaults this gives four attempts, separated by waits of 2000, 4000 and
            // 8000 ms.
            int maxRetries = Configuration.Network.VideoUploadMaxRetryCount;
            TimeSpan timeoutSpan = TimeSpan.FromSeconds(Configuration.Network.VideoUploadTimeoutInSec);
            // Keeps the last HTTP status received for the final error message; it stays at its
            // default value if every attempt threw before a response arrived.
            HttpStatusCode httpStatusCode = default;

            int retrys = 0;

            // Using <= allows maxRetries + 1 attempts. With a non-negative count, the loop ends
            // only by break on success or by a throw on the last attempt.
            while (retrys <= maxRetries)
            {
                Log.Information($"- Starting Attempt: {retrys + 1} out of {maxRetries + 1}");
                try
                {
                    // A new client and a new file stream are opened for each attempt, so every
                    // retry reads the file again from the start.
                    using (var httpClient = new HttpClient())
                    {
                        // A timeout surfaces as an exception and is handled by the catch below
                        // like any other failure.
                        httpClient.Timeout = timeoutSpan; // Set the timeout for the HttpClient
                        using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                        {
                            var content = new StreamContent(fileStream);
                            var response = await httpClient.PutAsync(uploadUrl, content).ConfigureAwait(false);
                            httpStatusCode = response.StatusCode;

                            if (!response.IsSuccessStatusCode)
                            {
                                Log.Error($"- Failed to upload file on attempt {retrys + 1}. Status: {response.StatusCode}");
                                if (retrys == maxRetries)
                                {
                                    await UpdateUploadStatus(highlightId, updateUrl, VideoUploadStatus.FAILED).ConfigureAwait(false);
                                    throw new InvalidOperationException($"Failed to upload file after {maxRetries} attempts. Status: {response.StatusCode}");
                                }
                            }
                            else
                            {
                                Log.Information($"- UploadFileToS3: file: {highlightId} -> Successful!");
                                break; // Success, exit the retry loop
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"- Exception encountered on video upload, attempt #{retrys + 1}: Exception: {ex.Message}");
                    if (retrys == maxRetries)
                    {
                        await UpdateUploadStatus(highlightId, updateUrl, VideoUploadStatus.FAILED).ConfigureAwait(false);
                        throw new InvalidOperationException($"Failed to upload file after {maxRetries} attempts. Aborting! Status: {httpStatusCode}");
                    }
                }

                Log.Information($"- Waiting for {exponentialBackoffDelay} milliseconds before retry.");
                await Task.Delay(exponentialBackoffDelay);
                exponentialBackoffDelay *= 2; // Double the delay for the next attempt
                retrys++;
            }

            // This point is reached after a successful upload; the local clip is deleted before
            // UPLOADED is reported.
            File.Delete(filePath);
            Log.Information($"- File uploaded. Trying to update about status: {VideoUploadStatus.UPLOADED}");
            await UpdateUploadStatus(highlightId, updateUrl, VideoUploadStatus.UPLOADED).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends a Bearer-authenticated PUT whose JSON body carries the highlight id and the status
        /// name. Retries use the status-update settings with doubling delays. The loop makes at
        /// most StatusUpdateMaxRetryCount attempts, which is 3 with the defaults, waiting 2000,
        /// 4000 and then 8000 ms after each failed attempt. A null or empty AppToken skips the call
        /// entirely.
        /// </summary>
        private async Task UpdateUploadStatus(string highlightId, string apiUrl, VideoUploadStatus status)
        {
            Log.Information($"UpdateUploadStatus: Hid: {highlightId}; status: {status}; url:{apiUrl} -> Called!");

            if (string.IsNullOrEmpty(Configuration.App.AppToken))
            {
                Log.Warning("- No AppToken provided. Skipping API UpdateUploadStatus!");
                // If no appToken is provided, we cannot update the status, so we just return
                return;
            }

            int exponentialBackoffDelay = Configuration.Network.StatusUpdateExpoInitialBackoffDelay;
            int maxRetries = Configuration.Network.StatusUpdateMaxRetryCount;
            TimeSpan timeoutSpan = TimeSpan.FromSeconds(Configuration.Network.StatusUploadTimeoutInSec);
            HttpStatusCode httpStatusCode = default;

            int retrys = 0;

            while (retrys < maxRetries)
            {
                Log.Information($"- Starting Attempt: {retrys + 1} out of {maxRetries + 1}");
                try
                {
                    using (var httpClient = new HttpClient())
                    {
                        httpClient.Timeout = timeoutSpan; // Set the timeout for the HttpClient
                        using (var requestMessage = new HttpRequestMessage(HttpMethod.Put, apiUrl))
                        {
                            requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Configuration.App.AppToken);
                            // The status is sent by its enum member name, such as "UPLOADED",
                            // rather than its numeric value.
                            var strStatus = Enum.GetName(typeof(VideoUploadStatus), status);
                            // JsonContent.Create serializes the anonymous object to JSON and sets
                            // an application/json content type.
                            requestMessage.Content = JsonContent.Create(new
                            {
                                id = highlightId,
                                status = strStatus
                            });
                            var response = await httpClient.SendAsync(requestMessage).ConfigureAwait(false);

                            httpStatusCode = response.StatusCode;

                            if (!response.IsSuccessStatusCode)
                            {
                                Log.Error($"- Failed to update API on file upload status ({strStatus}) on attempt {retrys + 1}. Status: {response.StatusCode}");
                                if (retrys == maxRetries)
                                {
                                    throw new InvalidOperationException($"- Failed to update API on file upload status ({strStatus}) after {maxRetries} attempts. Status: {response.StatusCode}");
                                }
                            }
                            else
                            {
                                Log.Information($"- UpdateUploadStatus: Hid: {highlightId}; status: {status} -> Successful!");
                                break; // Success, exit the retry loop
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"- Exception encountered on status update: {status}, attempt #{retrys + 1}: Exception: {ex.Message}");
                    if (retrys == maxRetries)
                    {
                        throw new InvalidOperationException($"- Failed to update API on file upload status {status} after {maxRetries} attempts. Http Error: {httpStatusCode}");
                    }
                }
                Log.Information($"- Waiting for {exponentialBackoffDelay} milliseconds before retry.");
                await Task.Delay(exponentialBackoffDelay);
                exponentialBackoffDelay *= 2; // Double the delay for the next attempt
                retrys++;
            }
        }
    }
}
