/*
 * Downloads a media file from a server handler into a media directory, writing it to a ".tmp" file
 * and moving it to its final name once the transfer finishes. StartDownload builds the source URI
 * and resolves the target path inside the media directory. It then either reports an already
 * complete file or starts an asynchronous WebClient transfer that carries the MediaInfo as user
 * state. The WebClient's progress and completion events come back to the private handlers, which
 * pass throttled progress, completion or errors to the one subscribed IDownload listener. The
 * WebClient, the progress counter and the renaming flag are instance state shared through the
 * lazily created Instance, and SubscribeDownloader must be called before any result reaches a
 * listener.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.IO;
using DorreZo.Models.ResponseData ;
using DorreZo.Manager ;
using DorreZo.Utils;
using DorreZo.Listener;
using DorreZo.Service;
using System.Diagnostics;

namespace DorreZo.DownloadClient
{
    /// <summary>
    /// this class will handle the file download
    /// </summary>
    public class Downloader : IDisposable
    {
        private System.Threading.CancellationTokenSource cts;
        /// <summary>
        /// Created on first read of Instance, with no locking; the public constructor still allows
        /// separate instances.
        /// </summary>
        private static Downloader _instance;
        /// <summary>
        /// The single listener for progress, completion and error callbacks; while it is null,
        /// every handler skips the callback and results are dropped.
        /// </summary>
        private IDownload _iDownload = null;

        /// <summary>
        /// The WebClient of the latest transfer, replaced by StartMediaDownloadProcess;
        /// DisposeWebClient unhooks and disposes it but leaves the field set.
        /// </summary>
        WebClient _wc;
        /// <summary>
        /// Read by the progress handler and written only by the completion handler.
        /// </summary>
        bool _isFileBeingRenamed = false;

        public static Downloader Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Downloader();
                }
                return _instance;
            }

        }

        /// <summary>
        /// The last percentage passed to the listener; StartDownload resets it to 0 so each
        /// transfer's throttling starts fresh.
        /// </summary>
        private int _lastProgress = 0;
        public Downloader()
        {
            cts = new System.Threading.CancellationTokenSource();
        }

        /// <summary>
        /// Replaces any earlier listener, since only one is kept, and creates a new cancellation
        /// source.
        /// </summary>
        public void SubscribeDownloader(IDownload iDownload)
        {
            this._iDownload = iDownload;
            this.cts = new System.Threading.CancellationTokenSource();
        }

        /// <summary>
        /// Releases only the cancellation source; the null check makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (cts != null)
            {
                cts.Dispose();
                cts = null;
            }
            GC.SuppressFinalize(this);
        }

        private void Media_OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                if (this._isFileBeingRenamed)
                {
                    Trace.WriteLine("File is being renamed:");
                    LogManager.Instance.Log("File is being renamed:", 1);

                    return;
                }

              

                // Progress is forwarded only when it moves more than 5 points from the last
                // reported value. For example, with a last value of 0, 6 is forwarded, then 7
                // through 11 are skipped and 12 is forwarded. A value of 0 is never forwarded.
                if (e.ProgressPercentage > 0 && Math.Abs(e.ProgressPercentage - _lastProgress) > 5)
                {
                    _lastProgress = e.ProgressPercentage;
                    if (this._iDownload != null)
                    {
                        Trace.WriteLine("Media download progress: " + _lastProgress.ToString());

                        // The MediaInfo given to DownloadFileAsync comes back as UserState; the
                        // cast yields null if the state is anything else.
                        this._iDownload.OnDownloadProgress(e, e.UserState as MediaInfo);
                    }
                }
            }
            catch (Exception excpt)
            {
                // Exceptions, including any thrown by the listener, are logged and swallowed here.
                Trace.WriteLine("Error in DownloadProgress :: " + excpt.Message);
                LogManager.Instance.Log("Error in DownloadProgress :: " + excpt.Message, 1);

            }
        }


        private void Media_OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // Set before any work so that progress events arriving during the move are
                // ignored. It is cleared before the listener hears of a completed file, and on
                // every path once this handler ends.
                _isFileBeingRenamed = true;
                // Without a MediaInfo user state nothing further is done and the listener is not
                // told.
                if (e != null && e.UserState != null && e.UserState is MediaInfo)
                {
                    MediaInfo mediaToBeRenamed = e.UserState as MediaInfo;

                    string mediaFilePath = GetMediaFilePath(mediaToBeRenamed.FileName);
                    // A null path means the name escapes the media directory; throwing routes this
                    // to the outer catch, which reports an error to the listener.
                    if (mediaFilePath == null)
                    {
                        throw new IOException("Media file name does not resolve to a path inside the media directory: " + mediaToBeRenamed.FileName);
                    }

                    FileInfo fiRenamedMediaFile = new FileInfo(mediaFilePath);
                    // Any existing final file is deleted before the transfer's outcome is checked,
                    // so File.Move below never meets an existing target; on the error paths the
                    // old copy is already gone.
                    if (fiRenamedMediaFile != null && fiRenamedMediaFile.Exists)
                    {
                        File.Delete(fiRenamedMediaFile.FullName);
                    }

                    FileInfo fiDownloadedMediaFileToBeRenamed = new FileInfo(mediaFilePath + ".tmp");
                    // A failed or cancelled transfer, whose .tmp file may be partial, and a missing
                    // .tmp file are reported as an error so the listener can retry.
                    if (e.Error == null && !e.Cancelled && fiDownloadedMediaFileToBeRenamed != null && fiDownloadedMediaFileToBeRenamed.Exists)
                    {
                        try
                        {
                            Trace.WriteLine("Media_OnDownloadCompleted:: moving media file:- " + fiDownloadedMediaFileToBeRenamed.FullName + " to media file:- " + fiRenamedMediaFile.FullName);
                            LogManager.Instance.Log("Media_OnDownloadCompleted:: moving media file:- " + fiDownloadedMediaFileToBeRenamed.FullName + " to media file:- " + fiRenamedMediaFile.FullName, 1);


                            // A failed move lands in the inner catch and is reported as a download
                            // error.
                            File.Move(fiDownloadedMediaFileToBeRenamed.FullName, fiRenamedMediaFile.FullName);

                            this.DisposeWebClient();
                            if (this._iDownload != null)
                            {
                                // Cleared before the listener runs so that progress from any
                                // transfer started inside the callback is not ignored.
                                _isFileBeingRenamed = false;
                                this._iDownload.OnDownloadCompleted(e.UserState as MediaInfo);
                            }
                        }
                        catch (Exception exp)
                        {
                            Trace.WriteLine("Media_OnDownloadCompleted::Error in renaming the media file" + exp.Message);
                            LogManager.Instance.Log("Media_OnDownloadCompleted::Error in renaming the media file" + exp.Message, 1);
                            this.DisposeWebClient();
                            //To retry the download again
                            if (this._iDownload != null)
                            {
                                // This catch also receives exceptions thrown by the listener's
                                // OnDownloadCompleted, so the listener can hear both completion
                                // and error for one file.
                                this._iDownload.OnDownloadError(e.UserState as MediaInfo);
                            }
                        }
                    }
                    else
                    {
                        Trace.WriteLine("Media_OnDownloadCompleted::Download failed or temp file does not exist");
                        LogManager.Instance.Log("Media_OnDownloadCompleted::Download failed or temp file does not exist", 1);
                        this.DisposeWebClient();
                        //To retry the download again
                        if (this._iDownload != null)
                        {
                            this._iDownload.OnDownloadError(e.UserState as MediaInfo);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine("Media_OnDownloadCompleted::Error in proccessing media download complete:: " + exp.Message);
                LogManager.Instance.Log("Media_OnDownloadCompleted::Error in proccessing media download complete:: " + exp.Message, 1);
                this.DisposeWebClient();
                //To retry the download again
                if (this._iDownload != null)
                {
                    this._iDownload.OnDownloadError(e.UserState as MediaInfo);
                }
            }
            finally
            {
                _isFileBeingRenamed = false;
            }
        }

        /// <summary>
        /// To start the download of media
        /// </summary>
        /// <param name="mediaInfoToBeDownloaded"></param>
        public void StartDownload(MediaInfo mediaInfoToBeDownloaded)
        {
            try
            {
                _lastProgress = 0;
                // The MediaID is formatted in as the ID query value; if the result is not a valid
                // absolute URI, the method returns without any callback.
                string strSource = string.Format(PlayerApp.WCF_BASE_URL + "/downloadhandler.ashx?CONTEXT=YOUR_CONTEXT_KEY&ID={0}", mediaInfoToBeDownloaded.MediaID);

                Uri source;

                if (!Uri.TryCreate(strSource, UriKind.Absolute, out source))
                {
                    return;
                }

                // Blank names, and names that resolve outside the media directory, also return
                // silently with no callback.
                if (string.IsNullOrWhiteSpace(mediaInfoToBeDownloaded.FileName))
                    return;

                string mediaFilePath = GetMediaFilePath(mediaInfoToBeDownloaded.FileName);
                if (mediaFilePath == null)
                    return;

                FileInfo fiMediaFile = new FileInfo(mediaFilePath);

                if (fiMediaFile != null && fiMediaFile.Exists)
                {
                    //To check whether the download is completed file or partial. If its a completed file, it need not be downloaded again.
                    if (fiMediaFile.Length == mediaInfoToBeDownloaded.FileSize)
                    {
                        if (!mediaInfoToBeDownloaded.IsExistsLocal)
                            mediaInfoToBeDownloaded.IsExistsLocal = true;

                        this.DisposeWebClient();
                        if (this._iDownload != null)
                        {
                            this._iDownload.OnDownloadCompleted(mediaInfoToBeDownloaded);
                        }
                    }
                    else
                    {
                        File.Delete(fiMediaFile.FullName);
                        this.StartMediaDownloadProcess(mediaInfoToBeDownloaded, source);
                    }
                }
                else
                {
                    this.StartMediaDownloadProcess(mediaInfoToBeDownloaded, source);
                }

            }
            catch (Exception e)
            {
                // Covers failures before the transfer is queued, such as a null argument, a failed
                // delete or WebClient setup; the listener hears of them through OnDownloadError.
                Trace.WriteLine("Error in downloading media file " + e.Message);
                LogManager.Instance.Log("Error in downloading media file " + e.Message, 1);
                this.DisposeWebClient();
                if (this._iDownload != null)
                    this._iDownload.OnDownloadError(mediaInfoToBeDownloaded);
            }
        }

        /// <summary>
        /// To implement the media download
        /// </summary>
        /// <param name="mediaInfoToBeDownloaded"></param>
        /// <param name="source"></param>
		private void StartMediaDownloadProcess(MediaInfo mediaInfoToBeDownloaded,Uri source)
        {
            // The path is resolved again rather than passed in; a null result means no transfer
            // and no callback.
            string mediaFilePath = GetMediaFilePath(mediaInfoToBeDownloaded.FileName);
            if (mediaFilePath == null)
                return;

            Trace.WriteLine("Media " + mediaInfoToBeDownloaded.FileName + ".tmp is going to downloaded");
            // DownloadFileAsync returns once the transfer is queued. The result arrives later
            // through the completion handler, and data is written only to the ".tmp" path, never
            // to the final name.
            using (_wc = new WebClient())
            {
                _wc.DownloadProgressChanged += Media_OnDownloadProgressChanged;
                _wc.DownloadFileCompleted += Media_OnDownloadCompleted;
                _wc.DownloadFileAsync(source, mediaFilePath + ".tmp", mediaInfoToBeDownloaded);
            }
        }

        /// <summary>
        /// To resolve the full path of a media file, or null if it would lie outside the media directory
        /// </summary>
        /// <param name="fileName"></param>
        private string GetMediaFilePath(string fileName)
        {
            // The directory is normalised to a full path ending in exactly one separator, so the
            // prefix test below cannot match a sibling such as "media2" against "media".
            string mediaDirectory = Path.GetFullPath(FileUtils.Instance.MediaDirectory.FullName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string filePath = Path.GetFullPath(mediaDirectory + fileName);
            // GetFullPath collapses ".." segments, so a name like "..\x.mp4" resolves outside the
            // directory and fails the prefix check. A name that resolves to the directory itself
            // fails the length check. The comparison ignores case.
            if (filePath.Length <= mediaDirectory.Length || !filePath.StartsWith(mediaDirectory, StringComparison.OrdinalIgnoreCase))
                return null;
            return filePath;
        }

        /// <summary>
        /// To dispose the webclient instance
        /// </summary>
        private void DisposeWebClient()
        {
            try
            {
                if (_wc != null)
                {
                    // Unhooking stops this client's events from reaching the handlers; since the
                    // field stays set, later calls unhook and dispose the same client again.
                    _wc.DownloadProgressChanged -= Media_OnDownloadProgressChanged;
                    _wc.DownloadFileCompleted -= Media_OnDownloadCompleted;
                    _wc.Dispose();
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine("DisposeWebClient :: Error in disposing the web client :: " + exp.Message);
                LogManager.Instance.Log("DisposeWebClient :: Error in disposing the web client :: " + exp.Message, 1);
			}
        }

        /// <summary>
        /// To stop the download when there is a shutdown request
        /// </summary>
        public void CancelAllDownloads()
        {
            // The static flag is set before cancelling so MediaDownloadService can see it; nothing
            // here clears it.
            MediaDownloadService.IsDownloadBeingStopped = true;
            if (_wc != null)
            {
                // DisposeWebClient runs right after this and unhooks the completion handler, so
                // the cancelled transfer may never be reported to the listener.
                _wc.CancelAsync();
            }
            DisposeWebClient();
        }
    }
}
