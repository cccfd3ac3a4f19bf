/*
 * Downloads a request's files over HTTP into folders under Download\APS and records the progress
 * in PluginState. A single lazily created instance holds the state for one run at a time: the
 * token source, the HTTP clients keyed by URL, the current file folder and the
 * started/cancelled/completed flags. DownloadSoftwareAsync starts one DownloadFileAsync task per
 * file. Each task reports its bytes through a callback that updates the overall percentage.
 * CancelDownload reaches the running download through the shared token source and clients. Init
 * must be called before any method that logs, since every log goes through the stored invoker.
 */
using Evritra.AppProvisioningPlugin;
using Evritra.AppProvisioningPlugin.CommandHandlers;
using Evritra.AppProvisioningPlugin.Models;
using Evritra.AppProvisioningPlugin.PayloadTypes;
using Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes;
using Evritra.AppProvisioningPlugin.ResponseTypes.ResponseBody;
using Evritra.CertificateValidation;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Evritra.Managers.AppProvisioningPlugin
{
    public sealed class DownloadManager
    {

        /// <summary>
        /// Each DownloadFileAsync registers its client under the file's download URL so
        /// CancelDownload can abort requests still pending. When two files share a URL, TryAdd
        /// fails for the second, so only the first client is registered.
        /// </summary>
        private ConcurrentDictionary<string, HttpClient> _httpClients = new ConcurrentDictionary<string, HttpClient>();
        /// <summary>
        /// Created on the first GetInstance call and reused afterwards.
        /// </summary>
        private static DownloadManager instance;
        private IPluginHostInvoker _pluginHostInvoker;
        /// <summary>
        /// Holds the token source of the current run so CancelDownload can cancel it. The finally
        /// block in DownloadSoftwareAsync resets it to null only if it still belongs to that run.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = null;
        /// <summary>
        /// Holds the per-file folder most recently prepared by DownloadFileAsync. The parameterless
        /// RemoveInstallFiles deletes that folder and then resets this field to null.
        /// </summary>
        private string _currentFileDownloadDirectory = null;
        /// <summary>
        /// All three flags start false. A download counts as running while it is started and not
        /// yet completed.
        /// </summary>
        private bool _downloadStarted, _downloadCancelled, _downloadCompleted = false;

        private DownloadManager() { }

        public static DownloadManager GetInstance()
        {
            if (instance == null)
            {
                instance = new DownloadManager();
            }
            return instance;
        }

        /// <summary>
        /// Until this is called, _pluginHostInvoker is null, so any logging call would throw a
        /// NullReferenceException.
        /// </summary>
        public void Init(IPluginHostInvoker pluginHostInvoker)
        {
            this._pluginHostInvoker = pluginHostInvoker;
        }

        /// <summary>
        /// This is true after CancelDownload or after a run that ended by cancellation or error. It
        /// becomes false again when a new run starts.
        /// </summary>
        public bool IsCancelled()
        {
            return this._downloadCancelled;
        }

        public bool IsDownloadRunning()
        {
            return _downloadStarted && !_downloadCompleted;
        }
        /// <summary>
        /// CancelDownload
        /// </summary>
        public bool CancelDownload()
        {
            // When nothing is running, this returns false and leaves all state unchanged.
            if (!IsDownloadRunning())
            {
                _pluginHostInvoker.LogMessage((int)LogSeverity.Warning, "Cancel failed for download is not running.");
                return false;
            }

            bool isCancelSucceed = true;
            try
            {
                if (_cancellationTokenSource != null)
                {
                    // The token is watched by GetAsync, ReadAsync, the 10-second delay and
                    // ThrowIfCancellationRequested in DownloadFileAsync, so any file in one of
                    // those stages stops with an OperationCanceledException.
                    _cancellationTokenSource.Cancel();
                    if (IsDownloadRunning())
                    {
                        foreach (var httpClient in _httpClients.Values)
                        {
                            try
                            {
                                // A failure on one client is logged and the loop moves on, so the
                                // remaining clients are still cancelled.
                                httpClient.CancelPendingRequests();
                            }
                            catch (Exception e)
                            {
                                _pluginHostInvoker.LogMessage((int)LogSeverity.Warning, "CancelPendingRequests exception:" + e.Message);
                            }

                        }
                        // Clearing only drops the references. Each client is still disposed by its
                        // own using block in DownloadFileAsync.
                        _httpClients.Clear();
                    }

                    _pluginHostInvoker.LogMessage((int)LogSeverity.Warning, string.Format("Cancel success. IsDownloadRunning:{0}", IsDownloadRunning()));
                    isCancelSucceed = true;
                }
                else
                {
                    _pluginHostInvoker.LogMessage((int)LogSeverity.Warning, string.Format("Cancel failed. IsDownloadRunning:{0}", IsDownloadRunning()));
                    isCancelSucceed = false;
                }
            }
            catch (Exception e)
            {
                _pluginHostInvoker.LogMessage((int)LogSeverity.Warning, "Cancel error. Exception: " + e.Message);
                isCancelSucceed = false;
            }
            // These flags are set even when cancelling failed. The read loop in DownloadFileAsync
            // tests _downloadCancelled and stops, and IsDownloadRunning becomes false.
            _downloadStarted = false;
            _downloadCancelled = true;
            _downloadCompleted = true;
            return isCancelSucceed;
        }

        /// <summary>
        /// Downloads a file
        /// </summary>
        [ExcludeFromCodeCoverage]
        public async Task DownloadFileAsync(UdcFile file, bool isCheckInstall, IProgress<double> progress, CancellationToken cancellationToken, Action<long, string, double> reportProgress)
        {
            // A regular file gets a folder named after it without its extension. For example,
            // "setup.zip" is saved as Download\APS\setup\setup.zip. A .ps1 file (isCheckInstall)
            // is saved directly as Download\APS\check.ps1.
            string directoryName = Path.GetFileNameWithoutExtension(file.Name);
            string fileDownloadDirectory = Path.Combine(Constants.UdcDownloadDirectory, directoryName);
            string fileDownloadPath = isCheckInstall ? Path.Combine(Constants.UdcDownloadDirectory, file.Name) : Path.Combine(fileDownloadDirectory, file.Name);
            // Both resolved paths must stay under their base folder. Take "..\x.zip": its folder
            // is APS\x, but the file resolves to APS\x.zip, which is outside APS\x. That name
            // throws ArgumentException before any folder is created.
            if (!IsInsideDirectory(fileDownloadDirectory, Constants.UdcDownloadDirectory)
                || !IsInsideDirectory(fileDownloadPath, isCheckInstall ? Constants.UdcDownloadDirectory : fileDownloadDirectory))
            {
                throw new ArgumentException($"Invalid file name [{file.Name}].");
            }
            _currentFileDownloadDirectory = fileDownloadDirectory;
            if (!Directory.Exists(Constants.UdcDownloadDirectory))
            {
                Directory.CreateDirectory(Constants.UdcDownloadDirectory);
            }
            // Check-install files go straight into Download\APS, so they need no folder of their
            // own.
            if (!Directory.Exists(_currentFileDownloadDirectory) && !isCheckInstall)
            {
                Directory.CreateDirectory(_currentFileDownloadDirectory);
            }

            _pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Downloading file [" + file.Name + "] to '" + fileDownloadPath + "'");

            using (HttpClient httpClient = new HttpClient())
            {
                // The 30-second timeout bounds the request itself. A stall while reading the body
                // is caught by the 10-second race inside the loop.
                httpClient.Timeout = TimeSpan.FromSeconds(30);

                _httpClients.TryAdd(file.DownloadUrl, httpClient);

                // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                // streamed in chunks instead of being buffered whole. A non-success status throws
                // HttpRequestException, which DownloadSoftwareAsync records as Error.
                using (var response = await httpClient.GetAsync(file.DownloadUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                {
                    response.EnsureSuccessStatusCode();
                    // FileMode.Create overwrites any file already at that path.
                    using (var fileStream = new FileStream(fileDownloadPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        using (var contentStream = await response.Content.ReadAsStreamAsync())
                        {
                            // Set to -1 when the response has no Content-Length header.
                            var totalSize = response.Content.Headers.ContentLength ?? -1L;
                            // 81,920 bytes are read per chunk at most.
                            var buffer = new byte[8192 * 10];
                            long bytesRead = 0;
                            // Besides reaching the end of the stream, the loop also ends when
                            // CancelDownload sets _downloadCancelled.
                            while (!_downloadCancelled)
                            {
                                cancellationToken.ThrowIfCancellationRequested();

                                var readTask = contentStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);

                                // The read races a 10-second delay that shares the token. A read
                                // still unfinished after 10 seconds ends in TimeoutException, and
                                // a cancel makes the finished task a canceled one.
                                var delayTask = Task.Delay(10000, cancellationToken);
                                var completedTask = await Task.WhenAny(readTask, delayTask);

                                // A canceled task becomes OperationCanceledException.
                                // DownloadSoftwareAsync treats that exception, and
                                // TimeoutException, as a cancel.
                                if (completedTask.IsCanceled)
                                {
                                    throw new OperationCanceledException("ReadAsync has been canceled. Exception:" + completedTask.Exception?.Message + ",InnerException:" + completedTask.Exception?.InnerException?.Message);
                                }
                                if (completedTask == readTask)
                                {
                                    //read task is completed
                                    var read = await readTask;
                                    // A read of zero bytes marks the end of the stream.
                                    if (read == 0) break;

                                    await fileStream.WriteAsync(buffer, 0, read, cancellationToken);
                                    bytesRead += read;
                                    // With a Content-Length of 163,840, two full chunks give
                                    // 163840/163840 = 1.0 for this file.
                                    var currentFileProgress = (double)bytesRead / totalSize;

                                    // The first argument is the size of this chunk, not a running
                                    // total. The caller adds the chunks up across all files.
                                    reportProgress.Invoke(read, file.Name, currentFileProgress);

                                }
                                else
                                {
                                    throw new TimeoutException("ReadAsync timeout，maybe network disconnect.");
                                }
                            }

                            // Removed only when the loop ends without an exception. Otherwise the
                            // entry stays until CancelDownload or the finally block clears the
                            // dictionary.
                            _httpClients.TryRemove(file.DownloadUrl, out _);
                        }
                    }
                }
            }

            // The check is skipped after a cancel. Any status other than TRUSTED throws, and
            // DownloadSoftwareAsync records that as Error.
            if (!_downloadCancelled)
            {
                _pluginHostInvoker.LogMessage((int)LogSeverity.Info, "File [" + file.Name + "] downloaded successfully.");
                // Verify that the downloaded file is trusted
                TrustStatus trustStatus = FileValidator.GetTrustStatus(fileDownloadPath);
                if (trustStatus != TrustStatus.TRUSTED)
                {
                    // Throw an exception, so we stop the download process and won't extract the file.
                    throw new Exception($"File is not trusted by Evritra. [Status = {trustStatus}]");
                }
                _pluginHostInvoker.LogMessage((int)LogSeverity.Info, $"File [{file.Name}] is {trustStatus}");
            }
        }

        /// <summary>
        /// Downloads the software based on information available in the download request
        /// </summary>
        [ExcludeFromCodeCoverage]
        public async Task<bool> DownloadSoftwareAsync(DownloadRequest downloadRequest, bool checkInstallOnly = false)
        {
            // Only one run may be active. A second call while one is running returns false without
            // changing any state.
            if (_downloadStarted && !_downloadCompleted)
            {
                _pluginHostInvoker.LogMessage((int)LogSeverity.Error, "Download already started.");
                return false;
            }

            _pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Download Request: " + JsonConvert.SerializeObject(downloadRequest));
            // A null or empty file list returns false before any flag or progress is touched.
            if (downloadRequest.FileList == null || downloadRequest.FileList.Count() == 0)
            {
                return false;
            }
            // Progress is keyed by the L1FruPn and ModuleFruPn pair. A running install for the
            // same pair blocks the download.
            AppProgress appProgress = PluginState.GetInstance().GetAppProgress(downloadRequest.L1FruPn, downloadRequest.ModuleFruPn);
            if (appProgress != null && appProgress.Step == AppStep.INSTALL && appProgress.Status == InstallStatus.InstallStarted)
            {
                _pluginHostInvoker.LogMessage((int)LogSeverity.Error, "Install already started.");
                return false;
            }

            if (checkInstallOnly)
            {
                // The test is a case-insensitive substring match, so a ".PS1" anywhere in the name
                // keeps the file.
                downloadRequest.FileList = downloadRequest.FileList.Where(file => file.Name.ToUpper().Contains(".PS1")).ToList();
            }

            // Each report is recorded at once on the downloading thread, so none can arrive after
            // the run has ended.
            Action<double> overallProgress = downloadProgress =>
            {
                //report
                AppProgress currentProgress = new AppProgress
                {
                    L1FruPn = downloadRequest.L1FruPn,
                    ModuleFruPn = downloadRequest.ModuleFruPn,
                    Progress = Convert.ToInt32(downloadProgress * 100),
                    Status = DownloadStatus.DownloadStarted,
                    Step = AppStep.DOWNLOAD
                };
                // Convert.ToInt32 rounds halves to even. For example, a fraction of 0.375 gives
                // 37.5, which becomes 38, and 0.125 gives 12.5, which becomes 12.
                PluginState.GetInstance().SetAppProgress(currentProgress);
            };
            //create cancellation val
            var cancellationTokenSource = new CancellationTokenSource();
            try
            {
                // Stored in the shared field so CancelDownload can reach this run's token.
                _cancellationTokenSource = cancellationTokenSource;
                // The overall fraction is based on the declared sizes, e.g. files of 100 and 300
                // bytes give a total of 400; a zero total leaves it at 0.
                long totalSize = downloadRequest.FileList.Sum(x => x.Size);
                // The file tasks report concurrently, so the running total is updated with
                // Interlocked.Add.
                long totalBytesDownloaded = 0;

                // The flags are set before any task starts, so IsDownloadRunning is true for the
                // whole run.
                _downloadStarted = true;
                _downloadCancelled = false;
                _downloadCompleted = false;
                // Debug progress is logged when at least 250 seconds have passed since the last
                // log, or when a file or the whole run reaches a fraction of exactly 1.
                DateTimeOffset lastTimeProgressUpdate = DateTimeOffset.Now;
                // Select is lazy: the tasks are created, and all files start downloading at once,
                // when Task.WhenAll enumerates them.
                var downloadTasks = downloadRequest.FileList.Select(request =>
                {
                    // No IProgress is passed. Progress flows only through the callback, and each
                    // .ps1 file goes into Download\APS itself.
                    return DownloadFileAsync(request, request.Name.ToUpper().Contains(".PS1"), null, cancellationTokenSource.Token, (size, fileName, fileProgress) =>
                    {

                        Interlocked.Add(ref totalBytesDownloaded, size);
                        // For example, after 200 of 400 declared bytes the fraction is 0.5, which
                        // is recorded as Progress 50.
                        var totalProgress = totalSize > 0 ? (double)totalBytesDownloaded / totalSize : 0;
                        overallProgress(totalProgress);
                        DateTime currentTime = DateTime.Now;
                        if ((currentTime - lastTimeProgressUpdate).TotalSeconds >= 250 || fileProgress == 1 || totalProgress == 1)
                        {
                            _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, $"FILE PROGRESS [{fileName}] {fileProgress:P2}");
                            _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, $"TOTAL PROGRESS {totalProgress:P2}");
                            lastTimeProgressUpdate = currentTime;
                        }

                    });
                });

                // This waits for every file. If any file fails, the await rethrows one of the
                // failures after all tasks have finished.
                await Task.WhenAll(downloadTasks);

                _pluginHostInvoker.LogMessage((int)LogSeverity.Debug, "Download completed successfully.");

                // Success clears the cancelled flag and marks the run completed, so a new run may
                // start.
                _downloadStarted = false;
                _downloadCancelled = false;
                _downloadCompleted = true;

                //report
                appProgress = new AppProgress
                {
                    L1FruPn = downloadRequest.L1FruPn,
                    ModuleFruPn = downloadRequest.ModuleFruPn,
                    Progress = 100,
                    Status = DownloadStatus.DownloadComplete,
                    Step = AppStep.DOWNLOAD
                };
                // After a successful run the pair shows DOWNLOAD, DownloadComplete and 100.
                PluginState.GetInstance().SetAppProgress(appProgress);
            }
            catch (Exception e)
            {
                //when download is cancel , OperationCanceledException will be throw
                if (e is OperationCanceledException || e is TimeoutException)
                {
                    // Cancels and read timeouts share this path. Both delete the current file
                    // folder and record DownloadCancelled at 0.
                    _pluginHostInvoker.LogMessage((int)LogSeverity.Warning, "Download canceled by user. " + e.Message);
                    //remove install files
                    RemoveInstallFiles();

                    //report cancelled status
                    appProgress = new AppProgress
                    {
                        L1FruPn = downloadRequest.L1FruPn,
                        ModuleFruPn = downloadRequest.ModuleFruPn,
                        Progress = 0,
                        Status = DownloadStatus.DownloadCancelled,
                        Step = AppStep.DOWNLOAD
                    };

                }
                else
                {
                    // Other failures, such as an HTTP status, a file that fails the trust check or
                    // an invalid name, record Error at 0. This path does not delete any files.
                    _pluginHostInvoker.LogMessage((int)LogSeverity.Error, "Exception during download. " + e.Message);

                    //report error
                    appProgress = new AppProgress
                    {
                        L1FruPn = downloadRequest.L1FruPn,
                        ModuleFruPn = downloadRequest.ModuleFruPn,
                        Progress = 0,
                        Status = DownloadStatus.Error,
                        Step = AppStep.DOWNLOAD
                    };
                }
                PluginState.GetInstance().SetAppProgress(appProgress);

                // Both failure paths set _downloadCancelled, so the method returns false.
                _downloadStarted = false;
                _downloadCancelled = true;
                _downloadCompleted = true;
            }
            finally
            {
                // The finally runs on every path, so no client or token source outlives the run; a
                // run started after a cancel keeps its own.
                if (Interlocked.CompareExchange(ref _cancellationTokenSource, null, cancellationTokenSource) == cancellationTokenSource)
                {
                    _httpClients.Clear();
                }
                cancellationTokenSource.Dispose();
            }

            // This is true only after the success path. The cancel and error paths both leave
            // _downloadCancelled set.
            return !_downloadCancelled;
        }

        /// <summary>
        /// Removes the install files.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void RemoveInstallFiles(string directory)
        {
            
            // The loop continues until the folder is gone or found in use, at most ten times; an
            // IOException with other text repeats immediately with no delay.
            for (var attempt = 0; attempt < 10 && Directory.Exists(directory); attempt++)
            {
                try
                {
                    _pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Removing software install files at '" + directory + "'");
                    // The recursive delete removes the folder together with all of its contents.
                    Directory.Delete(directory, true);
                }
                catch (IOException e)
                {
                    // An in-use file is recognised by the text of the exception message. The loop
                    // then stops and leaves the files in place.
                    if (e.Message.Contains("because it is being used by another process"))
                    {
                        _pluginHostInvoker.LogMessage((int)LogSeverity.Error, "Install already started. Skiping removal of install files.");
                        break;
                    }
                    else
                    {
                        _pluginHostInvoker.LogMessage((int)LogSeverity.Error, "IOException : " + e.Message);
                    }
                }
                catch (Exception e)
                {
                    _pluginHostInvoker.LogMessage((int)LogSeverity.Error, "Exception during deletion of install files. " + e.Message);
                    _pluginHostInvoker.LogMessage((int)LogSeverity.Error, "Retry in 200ms...");
                    // Errors other than IOException wait 200 ms before the next attempt. A null
                    // directory makes Directory.Exists false, so the loop does not run.
                    Task.Delay(200).Wait();
                    continue;
                }
            }
        }

        private static bool IsInsideDirectory(string path, string baseDirectory)
        {
            // A trailing separator is added so a sibling such as "APS2" cannot pass as being
            // inside "APS". For example, the base becomes "C:\X\APS\", and "C:\X\APS2\f" fails the
            // check. The comparison ignores case.
            string basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Deletes the most recently prepared file folder and clears the field, so a second call
        /// finds null and deletes nothing.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void RemoveInstallFiles()
        {
            RemoveInstallFiles(_currentFileDownloadDirectory);
            _currentFileDownloadDirectory = null;
        }

        /// <summary>
        /// Sends a download request to the DownloadProgressHandler.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void SendDownloadProgressCommand(DownloadProgressPayload downloadProgressPayload)
        {
            // A new handler is created for each call, and the payload is passed on with the flag
            // set to true.
            DownloadProgressHandler downloadProgressHandler = new DownloadProgressHandler(_pluginHostInvoker);
            downloadProgressHandler.ExecuteCommand(downloadProgressPayload, true);
        }
    }

}
