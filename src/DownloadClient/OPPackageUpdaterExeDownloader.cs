/*
 * Downloads an updater executable described by an OPPackageUpdaterExeInfo and reports the outcome
 * to one subscribed IOPPackageUpdaterExeDownloader listener. StartDownload validates the info and
 * reuses an existing file in the updater directory when its length equals FileSize. Otherwise it
 * deletes matching older files and starts an asynchronous WebClient download into Name plus
 * ".tmp", passing the info as user state. OnDownloadCompleted gets that info back, checks the temp
 * file's length, moves the file to its final name and reports completion, or reports an error. The
 * current web client and a rename flag are instance state shared by these handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using DorreZo.Listener;
using DorreZo.Manager;
using DorreZo.Models;
using DorreZo.Utils;

namespace DorreZo.DownloadClient
{
	class OPPackageUpdaterExeDownloader
	{
        /// <summary>
        /// DeleteAnyVerOPIfExist tests this pattern, ignoring case, against each path in the
        /// updater directory and deletes every path that contains it.
        /// </summary>
        private const string OP_UPDATER_NAME = "op_updater";

        /// <summary>
        /// Error value set on the info after a completed download when the temp file is missing or
        /// its length differs from FileSize.
        /// </summary>
        public static readonly string PACKAGE_FILE_DOES_NOT_EXIST = "PACKAGE_FILE_DOES_NOT_EXIST";
        /// <summary>
        /// Error value set when processing a completed download throws; the info is created empty
        /// if none had been read from the user state yet.
        /// </summary>
        public static readonly string DOWNLOAD_COMPLETED_ERROR = "DOWNLOAD_COMPLETED_ERROR";

        /// <summary>
        /// Replaced with a new source by the constructor and by each SubscribeDownloader call;
        /// Dispose disposes it and sets it to null.
        /// </summary>
        private CancellationTokenSource cts;

        /// <summary>
        /// Created on first access to Instance; the public constructor still allows separate
        /// instances, each with its own listener and client.
        /// </summary>
        private static OPPackageUpdaterExeDownloader _instance;

        /// <summary>
        /// Only one listener is held and SubscribeDownloader replaces it; every callback checks it
        /// for null, so with no listener outcomes are only logged.
        /// </summary>
        private IOPPackageUpdaterExeDownloader _iOPPackageUpdaterExeDownloader;
		/// <summary>
		/// Client for the current download; StartOPUpdaterEXEDownloadProcess assigns it and
		/// DisposeWebClient detaches and disposes it.
		/// </summary>
		private WebClient _wc;
		/// <summary>
		/// Set once a completed download without error is being processed; while it is set,
		/// progress events are only logged. It is cleared only after a successful move when a
		/// listener is subscribed.
		/// </summary>
		private bool _isFileBeingRenamed;

		public static OPPackageUpdaterExeDownloader Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new OPPackageUpdaterExeDownloader();
				}

				return _instance;
			}
        }

        public OPPackageUpdaterExeDownloader()
        {
            cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Replaces any earlier listener, so only the latest subscriber receives callbacks.
        /// </summary>
        public void SubscribeDownloader(IOPPackageUpdaterExeDownloader iDownloader)
        {
            _iOPPackageUpdaterExeDownloader = iDownloader;
            cts = new CancellationTokenSource();
        }

        public void Dispose()
        {
            if (cts != null)
            {
                cts.Dispose();
                cts = null;
            }

            GC.SuppressFinalize(this);
        }

		/// <summary>
		/// Progress values are never forwarded to the listener; the handler only logs while a
		/// rename is under way.
		/// </summary>
		void OnDownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
		{
			try
			{
				if (_isFileBeingRenamed)
				{
					Trace.WriteLine("[IOPPackageUpdaterExeDownloader] File is being renamed:");
					LogManager.Instance.Log("[IOPPackageUpdaterExeDownloader] File is being renamed:", LogManager.LogModule.ApplicationRunning);
					return;
				}
			}
			catch (Exception iE)
			{
				Trace.WriteLine("Error in DownloadProgress :: " + iE.Message);
				LogManager.Instance.Log("Error in DownloadProgress :: " + iE.Message, LogManager.LogModule.ApplicationRunning);
			}
        }

        void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            OPPackageUpdaterExeInfo packageUpdaterExe = null;

            try
            {
                // With no event arguments there is no info to return, so the string form of the
                // error callback is used.
                if (e == null)
                {
                    Trace.WriteLine("Error in download file");
                    LogManager.Instance.Log("Error in download file", LogManager.LogModule.ApplicationRunning);
                    if (_iOPPackageUpdaterExeDownloader != null)
                    {
                        _iOPPackageUpdaterExeDownloader.OnOPPackageUpdaterExeDownloadError("Error in download file");
                    }
                    return;
                }

                // A failed transfer is reported with its message appended; this path touches
                // neither the temp file nor the web client.
                if (e.Error != null && !String.IsNullOrEmpty(e.Error.Message))
                {
                    Trace.WriteLine("Error in download file");
                    LogManager.Instance.Log("Error in download file", LogManager.LogModule.ApplicationRunning);

                    if (_iOPPackageUpdaterExeDownloader != null)
                    {
                        _iOPPackageUpdaterExeDownloader.OnOPPackageUpdaterExeDownloadError("Error in download file:" + e.Error?.Message);
                    }

                    return;
                }

                _isFileBeingRenamed = true;
                // The info passed as user state to DownloadFileAsync comes back here; if it is
                // missing or of another type, nothing is reported.
                if (e != null && e.UserState != null && e.UserState is OPPackageUpdaterExeInfo)
                {
                    packageUpdaterExe = (OPPackageUpdaterExeInfo)e.UserState;

                    // An existing file at the final name is removed first because File.Move fails
                    // when the destination already exists.
                    FileInfo destinationOPUpdaterEXEFileInfo = new FileInfo(FileUtils.Instance.OPPackageUpdaterEXEDirectory.FullName + "\\" + packageUpdaterExe.Name);
                    if (destinationOPUpdaterEXEFileInfo != null && destinationOPUpdaterEXEFileInfo.Exists)
                    {
                        File.Delete(destinationOPUpdaterEXEFileInfo.FullName);
                    }

                    FileInfo packageFileInfo = new FileInfo(FileUtils.Instance.OPPackageUpdaterEXEDirectory.FullName + "\\" + packageUpdaterExe.Name + ".tmp");
                    // Example: with FileSize 2048, a 2048-byte temp file is moved, but a 2000-byte
                    // temp file gives PACKAGE_FILE_DOES_NOT_EXIST even though the file exists.
                    if (packageFileInfo != null && packageFileInfo.Exists && (packageFileInfo.Length == packageUpdaterExe.FileSize))
                    {
                        try
                        {
                            Trace.WriteLine("OnDownloadCompleted:: moving package file:- " + packageFileInfo.FullName + " to package file:- " + destinationOPUpdaterEXEFileInfo.FullName);
                            LogManager.Instance.Log("OnDownloadCompleted:: moving package file:- " + packageFileInfo.FullName + " to package file:- " + destinationOPUpdaterEXEFileInfo.FullName, LogManager.LogModule.ApplicationRunning);

                            File.Move(packageFileInfo.FullName, destinationOPUpdaterEXEFileInfo.FullName);

                            DisposeWebClient();

                            if (_iOPPackageUpdaterExeDownloader != null)
                            {
                                _isFileBeingRenamed = false;

                                // PackageLocalURL is set to the final path only on this successful
                                // path.
                                packageUpdaterExe.PackageLocalURL = destinationOPUpdaterEXEFileInfo.FullName;

                                _iOPPackageUpdaterExeDownloader.OnOPPackageUpdaterExeDownloadCompleted(packageUpdaterExe);
                            }
                        }
                        catch (Exception iFileE)
                        {
                            Trace.WriteLine("OnDownloadCompleted::Error in renaming the package file" + iFileE.Message);
                            LogManager.Instance.Log("OnDownloadCompleted::Error in renaming the package file" + iFileE.Message, LogManager.LogModule.ApplicationRunning);

                            DisposeWebClient();

                            if (_iOPPackageUpdaterExeDownloader != null)
                            {
                                // A failed delete or move is reported with the exception message
                                // as Error.
                                packageUpdaterExe.Error = iFileE.Message;
                                _iOPPackageUpdaterExeDownloader.OnOPPackageUpdaterExeDownloadError(packageUpdaterExe);
                            }
                        }
                    }
                    else
                    {
                        Trace.WriteLine("OnDownloadCompleted::Downloaded package temp file does not exist");
                        LogManager.Instance.Log("OnDownloadCompleted::Downloaded package temp file does not exist", LogManager.LogModule.ApplicationRunning);

                        DisposeWebClient();

                        if (_iOPPackageUpdaterExeDownloader != null)
                        {
                            packageUpdaterExe.Error = PACKAGE_FILE_DOES_NOT_EXIST;
                            _iOPPackageUpdaterExeDownloader.OnOPPackageUpdaterExeDownloadError(packageUpdaterExe);
                        }
                    }
                }
            }
            catch (Exception iE)
            {
                Trace.WriteLine("OnDownloadCompleted::Error in proccessing media download complete:: " + iE.Message);
                LogManager.Instance.Log("OnDownloadCompleted::Error in proccessing media download complete:: " + iE.Message, LogManager.LogModule.ApplicationRunning);

                DisposeWebClient();

                if (_iOPPackageUpdaterExeDownloader != null)
                {
                    // If the failure happened before the user state was read, an empty info
                    // carries the error.
                    if (packageUpdaterExe == null)
                        packageUpdaterExe = new OPPackageUpdaterExeInfo();

                    packageUpdaterExe.Error = DOWNLOAD_COMPLETED_ERROR;

                    _iOPPackageUpdaterExeDownloader.OnOPPackageUpdaterExeDownloadError(packageUpdaterExe);
                }
            }
        }
		
        /// <summary>
        /// Checks run in order: URL present, URL absolute, Name present, Version present. The first
        /// one that fails sets Error and reports it through OnError without touching any file.
        /// </summary>
        public void StartDownload(OPPackageUpdaterExeInfo opPackageUpdaterExeinfo)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(opPackageUpdaterExeinfo.PackageDownloadURL))
                {
                    opPackageUpdaterExeinfo.Error = "Package download URL not found";
                    OnError(opPackageUpdaterExeinfo);
                    return;
                }

                Uri uriSource;
                // Example: "updates/op.exe" is relative, so it fails here with the same message as
                // a blank URL.
                if (!Uri.TryCreate(opPackageUpdaterExeinfo.PackageDownloadURL, UriKind.Absolute, out uriSource))
                {
                    opPackageUpdaterExeinfo.Error = "Package download URL not found";
                    OnError(opPackageUpdaterExeinfo);
                    return;
                }

                if (string.IsNullOrWhiteSpace(opPackageUpdaterExeinfo.Name))
                {
                    opPackageUpdaterExeinfo.Error = "Package name not found";
                    OnError(opPackageUpdaterExeinfo);
                    return;
                }

                if (string.IsNullOrWhiteSpace(opPackageUpdaterExeinfo.Version))
                {
                    opPackageUpdaterExeinfo.Error = "Package version not found";
                    OnError(opPackageUpdaterExeinfo);
                    return;
                }

                // An existing final file whose length equals FileSize is reported as completed
                // without downloading; a file of any other length leads to a fresh download.
                FileInfo opUpdaterPackageFile = new FileInfo(FileUtils.Instance.OPPackageUpdaterEXEDirectory.FullName + "\\" + opPackageUpdaterExeinfo.Name);
                if (opUpdaterPackageFile != null && opUpdaterPackageFile.Exists)
                {
                    if (((opUpdaterPackageFile.Length == opPackageUpdaterExeinfo.FileSize)))
                    {
                        DisposeWebClient();

                        opPackageUpdaterExeinfo.PackageLocalURL = opUpdaterPackageFile.FullName;

                        if (_iOPPackageUpdaterExeDownloader != null)
                        {
                            _iOPPackageUpdaterExeDownloader.OnOPPackageUpdaterExeDownloadCompleted(opPackageUpdaterExeinfo);
                        }
                    }
                    else
                    {
                        // Matching files are removed before every new download, whether or not a
                        // final file was found.
                        DeleteAnyVerOPIfExist();
                        StartOPUpdaterEXEDownloadProcess(opPackageUpdaterExeinfo, uriSource);
                    }
                }
                else
                {
                    DeleteAnyVerOPIfExist();
                    StartOPUpdaterEXEDownloadProcess(opPackageUpdaterExeinfo, uriSource);
                }
            }
            catch (Exception iE)
            {
                // Errors from the checks, the file lookups or starting the download are reported
                // with the exception message.
                Trace.WriteLine("Error in downloading exe file " + iE.Message);
                LogManager.Instance.Log("Error in downloading exe file " + iE.Message, LogManager.LogModule.ApplicationRunning);

                DisposeWebClient();

                if (_iOPPackageUpdaterExeDownloader != null)
                {
                    opPackageUpdaterExeinfo.Error = iE.Message;
                    _iOPPackageUpdaterExeDownloader.OnOPPackageUpdaterExeDownloadError(opPackageUpdaterExeinfo);
                }
            }
        }

        private void DeleteAnyVerOPIfExist()
        {
            // Directory.GetFiles returns full paths, so the pattern is matched against the
            // directory part as well as the file name.
            List<string> files = new List<string>(Directory.GetFiles(FileUtils.Instance.OPPackageUpdaterEXEDirectory.FullName));

            files.ForEach(delegate (string file)
            {
                Regex r = new Regex(OP_UPDATER_NAME, RegexOptions.IgnoreCase);
                if(r.IsMatch(file))File.Delete(file);
            });
        }

        private void StartOPUpdaterEXEDownloadProcess(OPPackageUpdaterExeInfo packageInfo, Uri source)
        {
            Trace.WriteLine("EXE " + packageInfo.Name + ".tmp is going to downloaded");
            LogManager.Instance.Log("EXE " + packageInfo.Name + ".tmp is going to downloaded", LogManager.LogModule.ApplicationRunning);

            using (_wc = new WebClient())
            {
                _wc.DownloadProgressChanged += OnDownloadProgressChanged;
                _wc.DownloadFileCompleted += OnDownloadCompleted;
                // The target is Name plus ".tmp" in the updater directory, the same path
                // OnDownloadCompleted checks before renaming.
                _wc.DownloadFileAsync(source, FileUtils.Instance.OPPackageUpdaterEXEDirectory.FullName + "\\" + packageInfo.Name + ".tmp", packageInfo);
            }
        }

        /// <summary>
        /// Both handlers are detached before disposing, so no later event from this client reaches
        /// this instance; failures here are only logged.
        /// </summary>
        private void DisposeWebClient()
        {
            try
            {
                if (_wc != null)
                {
                    _wc.DownloadProgressChanged -= OnDownloadProgressChanged;
                    _wc.DownloadFileCompleted -= OnDownloadCompleted;
                    _wc.Dispose();
                }
            }
            catch (Exception iE)
            {
                Trace.WriteLine("DisposeWebClient :: Error in disposing the web client :: " + iE.Message);
                LogManager.Instance.Log("DisposeWebClient :: Error in disposing the web client :: " + iE.Message, LogManager.LogModule.ApplicationRunning);
            }
        }

        public void CancelAllDownloads()
        {
            if (_wc != null)
            {
                // CancelAsync asks the pending transfer to stop; the client is then detached and
                // disposed.
                _wc.CancelAsync();
            }

            DisposeWebClient();
        }

        /// <summary>
        /// Logs the Error already set on the info and forwards the info to the listener, if there
        /// is one.
        /// </summary>
        private void OnError(OPPackageUpdaterExeInfo packageInfo)
        {
            Trace.WriteLine("OnError OPPackageUpdaterExeInfo :: " + packageInfo.Error);
            LogManager.Instance.Log("OnError OPPackageUpdaterExeInfo :: " + packageInfo.Error, LogManager.LogModule.ApplicationRunning);

            if (_iOPPackageUpdaterExeDownloader != null)
            {
                _iOPPackageUpdaterExeDownloader.OnOPPackageUpdaterExeDownloadError(packageInfo);
            }
        }
    }
}
