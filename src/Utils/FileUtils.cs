/*
 * Finds a storage drive, keeps the player's folders under DorreZo on it, and stores the player's
 * state as JSON text files. The singleton's constructor picks the drive root first and then
 * creates the media and archive folders from it, so that root must be set before any folder is
 * built. Each Get method reads one named file from the archive folder through ReadFile, and
 * WriteFile stores objects there; failures are traced and become default values or no-ops.
 * DeleteExpiredMediaFiles30DaysOld compares the media folder with the current media plan. It marks
 * plan entries whose files are present and deletes unplanned files older than 30 days.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DorreZo.Models;
using DorreZo.Models.ResponseData;

namespace DorreZo.Utils
{
	public class FileUtils
	{
		private const string D_DRIVE = "D:\\";
		private const string C_DRIVE = "C:\\";

		#region Singleton
		private static FileUtils _instance;

        /// <summary>
        /// Created on first access; the constructor is private, so this is the only way to get the
        /// object.
        /// </summary>
        public static FileUtils Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new FileUtils();
				}

				return _instance;
			}
		}
		#endregion


                
        /// <summary>
        /// Captured once, from the working directory at the time the instance is constructed.
        /// </summary>
        public DirectoryInfo AppInstallationDirectory { get; } = new DirectoryInfo(Environment.CurrentDirectory);

		private FileUtils()
		{
            // Must come first: CreateStorageDirectory builds every folder path from
            // _appStorageDirectory.
            _appStorageDirectory = GetInternalStorageFolder();
            CreateMediaAndArchiveDirectory();
        }

        private static readonly string FONT_DIRECTORY = "font";
        /// <summary>
        /// 1024 * 1024 bytes.
        /// </summary>
        public static readonly long MB_1 = 1048576;
        private static readonly string MEDIA_STORAGE_DIRECTORY = "garvevio";
		public static readonly string WEB_CACHE_DIRECTORY = "web_cache";
		private static readonly string ARCHIVE_STORAGE_DIRECTORY = "garvevio_archive";
		public static readonly string FILENAME_MEDIA_PLAN = "media_plan.txt";
		public static readonly string FILENAME_SOLVETRA_MEDIA_PLAN = "solvetra_media_plan.txt";
		public static readonly string FILENAME_LOCATION_SERVICE_HOUR = "location_ser_hour.txt";
		public static readonly string FILENAME_PLAYER_CONFIG = "player_config.txt";
		public static readonly string FILENAME_MACHINE_LOCATION = "machine_location.txt";
		public static readonly string FILENAME_MEDIA_FILES_PLAYED_STATUS = "media_files_play_status.txt";
		public static readonly string FILENAME_LOCAL_PREFERENCE = "local_pref.txt";
		public static readonly string FILENAME_PLAYER_LOGS = "player_log.txt";

		private DirectoryInfo _appStorageDirectory;

        public DirectoryInfo AppStorageDirectory => _appStorageDirectory;
        /// <summary>
        /// One drive is used as is; with several, D:\ is preferred when it is ready and not an
        /// optical drive, and C:\ is the fallback even if C:\ is not listed; no drives yields null.
        /// </summary>
        private DirectoryInfo GetInternalStorageFolder()
        {
            DirectoryInfo internalStorage;
            // Roots are sorted by path, for example C:\, D:\, E:\; with several drives the loop
            // below looks for D:\ among them.
            var rootDirs = DriveInfo.GetDrives().Select(x => x.RootDirectory.Root).ToList().OrderBy(x => x.Root.FullName).ToList();
            if (rootDirs == null || rootDirs.Count == 0)
            {
                internalStorage = null;
            }
            else if (rootDirs.Count == 1)
            {
                internalStorage = rootDirs[0];
            }
            else
            {
                internalStorage = null;
                foreach (var d in rootDirs)
                {
                    // A DriveInfo is built from the root so readiness and drive type can be
                    // tested; a D:\ that is not ready, or is an optical drive, is passed over.
                    var drive = new DriveInfo(d.FullName);
                    if (d.Name.Equals(D_DRIVE, StringComparison.OrdinalIgnoreCase) && drive.IsReady && drive.DriveType != DriveType.CDRom)
                    {
                        internalStorage = d;
                        break;
                    }
                }
                if (internalStorage == null)
                {
                    internalStorage = new DirectoryInfo(C_DRIVE);
                }
            }
            return internalStorage;
        }

		private DirectoryInfo _mediaDirectory;

		private DirectoryInfo _archiveDirectory;

		private DirectoryInfo _fontDirectory;
		
		private DirectoryInfo _opPackageUpdaterEXEDirectory;

		private DirectoryInfo _webCacheDirectory;

		/// <summary>
		/// Set on first access to the working directory at that moment, which can differ from
		/// AppInstallationDirectory if the working directory changed in between.
		/// </summary>
		public DirectoryInfo OPPackageUpdaterEXEDirectory
		{
			get
			{
				if (_opPackageUpdaterEXEDirectory == null)
				{
					_opPackageUpdaterEXEDirectory = new DirectoryInfo(Environment.CurrentDirectory);
				}

				return _opPackageUpdaterEXEDirectory;
			}
		}

		/// <summary>
		/// The constructor normally sets this folder already; the getter builds it only if that
		/// failed, and then any error reaches the caller.
		/// </summary>
		public DirectoryInfo MediaDirectory
		{
			get
			{
				if (_mediaDirectory == null)
				{
					_mediaDirectory = CreateStorageDirectory(MEDIA_STORAGE_DIRECTORY);
				}

				return _mediaDirectory;
			}
		}

		/// <summary>
		/// Created under DorreZo on the storage drive on first access, unlike the media and archive
		/// folders, which the constructor creates.
		/// </summary>
		public DirectoryInfo WebCacheDirectory
		{
			get
			{
				if (_webCacheDirectory == null)
				{
					_webCacheDirectory = CreateStorageDirectory(WEB_CACHE_DIRECTORY);
				}

				return _webCacheDirectory;
			}
		}

		public DirectoryInfo FontDirectory
		{
			get
			{
				if (_fontDirectory == null)
				{
					_fontDirectory = CreateStorageDirectory(FONT_DIRECTORY);
				}

				return _fontDirectory;
			}
		}

		public DirectoryInfo ArchiveDirectory
		{
			get
			{
				if (_archiveDirectory == null)
				{
					_archiveDirectory = CreateStorageDirectory(ARCHIVE_STORAGE_DIRECTORY);
				}

				return _archiveDirectory;
			}
		}


		/// <summary>
		/// Each reader below returns default(T) when its file is missing or cannot be parsed.
		/// </summary>
		public PlayerConfig GetPlayerConfig()
            => ReadFile<PlayerConfig>(FILENAME_PLAYER_CONFIG);

        public List<MediaFileStatus> GetMediaFilesPlayedStatus()
                => ReadFile<List<MediaFileStatus>>(FILENAME_MEDIA_FILES_PLAYED_STATUS);

        public List<MediaInfo> GetMediaPlan()
            => ReadFile<List<MediaInfo>>(FILENAME_MEDIA_PLAN);

        public MachineLocation GetMachineLocation()
            => ReadFile<MachineLocation>(FILENAME_MACHINE_LOCATION);

        /// <summary>
        /// Reads the same file as GetMediaFilesPlayedStatus, so both return the same content.
        /// </summary>
        public List<MediaFileStatus> GetLastMediaPlayedStatusList()
               => ReadFile<List<MediaFileStatus>>(FILENAME_MEDIA_FILES_PLAYED_STATUS);

        public LocationServiceHours GetLocationServiceHour()
            => ReadFile<LocationServiceHours>(FILENAME_LOCATION_SERVICE_HOUR);

        public  List<Models.RequestData.PlayerLog> GetPlayerLogs()
			   => ReadFile<List<Models.RequestData.PlayerLog>>(FILENAME_PLAYER_LOGS);

        /// <summary>
        /// Errors are traced, not thrown, so a missing drive does not stop construction; either
        /// folder can then stay null until its getter is used.
        /// </summary>
        public void CreateMediaAndArchiveDirectory()
        {
            try
            {
                _mediaDirectory = CreateStorageDirectory(MEDIA_STORAGE_DIRECTORY);
                _archiveDirectory = CreateStorageDirectory(ARCHIVE_STORAGE_DIRECTORY);
            }
            catch (Exception e)
            {
                Trace.WriteLine("CreateMediaAndConfigurationDirectory: Error in creating media/archive directory " + e.Message);
            }
        }
              
        /// <summary>
        /// Directory.CreateDirectory returns the folder when it already exists. A root such as "D:\"
        /// ends in a separator, so the result is "D:\DorreZo\garvevio".
        /// </summary>
        private DirectoryInfo CreateStorageDirectory(string dirName)
        {
            // When no drive was found, _appStorageDirectory is null and this line throws
            // NullReferenceException.
            return Directory.CreateDirectory($@"{_appStorageDirectory.FullName}DorreZo\" + dirName);
		}

        /// <summary>
        /// Serializes obj as JSON into the archive folder under fileName, replacing any existing
        /// file; a null obj is written as the JSON literal null.
        /// </summary>
        public void WriteFile(string fileName, Object obj , bool isSync=false)
        {
            try
            {
				// Only player config writes are traced, with the player's UID and channel name.
				if (fileName != null && fileName.Equals(FILENAME_PLAYER_CONFIG, StringComparison.OrdinalIgnoreCase) && obj!=null)
				{
					PlayerConfig playerConfiguration = obj as PlayerConfig;
					if (playerConfiguration != null)
					{
						Trace.WriteLine("Player Name: " + playerConfiguration.UID + " Channel Name: " + playerConfiguration.ChannelName);
					}
                }

                using (StreamWriter file = File.CreateText($"{ArchiveDirectory.FullName}{@"\"}{fileName}"))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(file, obj);
                }
               
            }
            catch (Exception e)
            {
				Trace.WriteLine("WriteFileAsync: Error in writing file [" + fileName + "]  " + e.Message);
			}
        }
				
        /// <summary>
        /// The text is read on a thread-pool task that is awaited synchronously; a missing file,
        /// unreadable content or invalid JSON is traced and yields default(T).
        /// </summary>
        public T ReadFile<T>(string fileName)
        {
            try
            {
                using (StreamReader reader = File.OpenText($"{ArchiveDirectory.FullName}{@"\"}{fileName}"))
                {
                    var logAsString = Task.Run(() => reader.ReadToEndAsync()).GetAwaiter().GetResult();
					if (logAsString == null)
					{
						return default(T);
					}
                    return JsonConvert.DeserializeObject<T>(logAsString);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("WriteFileAsync: Error in reading file [" + fileName + "]  " + e.Message);
                return default(T);
            }
        }

        /// <summary>
        /// A null parentFolder interpolates as an empty string, giving a path of \ followed by the
        /// file name; any exception is traced and reported as false.
        /// </summary>
        public bool IsFileExists(DirectoryInfo parentFolder, string fileName)
        {
            try
            {
                return File.Exists($"{parentFolder}{@"\"}{fileName}");
            }
            catch (Exception e)
            {
                Trace.WriteLine("IsFileExits: Error in IsFileExits [" + fileName + "]  " + e.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Skipped when parentFolder is null; File.Delete raises no error when the file is absent,
        /// so a second delete does nothing.
        /// </summary>
        public void DeleteFile(DirectoryInfo parentFolder, string fileName)
        {
            try
            {
                if (parentFolder != null)
                {
                    File.Delete($"{parentFolder}{@"\"}{fileName}");
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("WriteFileAsync: Error in deleting file [" + fileName + "]  " + e.Message);
            }
        }
        
        /// <summary>
        /// Needs a stored player config; without one nothing is checked or deleted.
        /// </summary>
        public void DeleteExpiredMediaFiles30DaysOld()
        {
            try
            {
                PlayerConfig pc = Instance.GetPlayerConfig();
                if (pc == null)
                {
                    Trace.WriteLine($"Player config does not exist");
                    return;
                }

                if (Instance.MediaDirectory == null)
                {
                    Trace.WriteLine("DeleteFilesNotInMP: Valneno media directory not exits");
                    return;
                }

                List<MediaInfo> mediaPlanList;
                // ContentType A, in any letter case, reads the plan from the media plan file;
                // every other value, including null, takes the video branch. If the plan file is
                // missing, the Count check below throws and the outer catch ends the whole
                // cleanup.
                if (pc.ContentType != null && StringComparer.OrdinalIgnoreCase.Equals(pc.ContentType, "A"))
                {
                    Trace.WriteLine($@"Channel is audio type");
                    mediaPlanList = Instance.GetMediaPlan();
                    // Only the first plan entry's type is inspected, and only for tracing; both
                    // audio kinds follow the same path afterwards.
                    if (mediaPlanList.Count > 0 && mediaPlanList.ElementAt(0) != null && mediaPlanList.ElementAt(0).GetMediaType() == MediaInfo.MediaType.FRY)
                    {
                        Trace.WriteLine($@"Channel is audio fry type");
                    }
                    else if (mediaPlanList.Count > 0 && mediaPlanList.ElementAt(0) != null && mediaPlanList.ElementAt(0).GetMediaType() == MediaInfo.MediaType.TIDAL)
                    {
                        Trace.WriteLine($@"Channel is tidal type");
                    }
                }
                else
                {
                    Trace.WriteLine($@"Channel is video type");
                    mediaPlanList = MediaInfo.GetAllMediaPlanInfos();
                }

                FileInfo[] files = Instance.MediaDirectory.GetFiles();
                foreach (FileInfo file in files)
                {
                    // widget_temp.html and the file currently downloading are never touched; the
                    // comparison with the download name is case-sensitive.
                    if (file != null && file.Name != null &&
                        file.Exists &&
                        !file.Name.Equals("widget_temp.html", StringComparison.OrdinalIgnoreCase)
                        && !file.Name.Equals(PlayerApp.Instance.CurrentDownloadingMediaFileName))
                    {
                        // A file can match several plan entries; each entry lacking a local path
                        // is updated, split between the SOLVETRA plan and the normal plan.
                        List<MediaInfo> mediaFiles = mediaPlanList.FindAll(x => x.FileName == file.Name);
                        if (mediaFiles.Count > 0)
                        {
                            foreach (var mediaFile in mediaFiles)
                            {
                                Trace.WriteLine($@"file [{file.Name}] exists in current media plan");
                                // Entries that already know their local file are left alone, so
                                // repeated runs do not rewrite the stored plan.
                                if (mediaFile.LocalFilePath == null || mediaFile.IsExistsLocal == false)
                                {
                                    mediaFile.LocalFilePath = file.DirectoryName;
                                    mediaFile.IsExistsLocal = true;
                                    if (mediaFile.IsSolveTraMedia)
                                    {
                                        Trace.WriteLine($@"file [{file.Name}] exists in current solvetra media plan");
                                        MediaInfo.UpdateMediaInfoInLocal(mediaFile, true);
                                    }
                                    else
                                    {
                                        Trace.WriteLine($@"file [{file.Name}] exists in current media plan");
                                        MediaInfo.UpdateMediaInfoInLocal(mediaFile, false);
                                    }
                                }
                            }
                        }
                        else
                        {
                            DateTime fileDateTime = File.GetLastWriteTime(file.FullName);
                            // A write time in year 2000 or earlier never counts as expired, so
                            // such files are kept; otherwise an unplanned file last written over
                            // 30 days ago, as judged by DateUtils, is deleted.
                            if (fileDateTime.Year > 2000 && DateUtils.IsDateOlderThanGivenDays(fileDateTime, 30))
                            {
                                Trace.WriteLine($@"file [{file.Name}] does not exist in current media plan and it is 30 days old, going to delete from local {fileDateTime.ToString()}");
                                // A failed delete throws to the outer catch, which stops checking
                                // the remaining files.
                                file.Delete();
                            }
                            else
                            {
                                Trace.WriteLine($@"file [{file.Name}] does not exist in current media plan but it is not 30 days old.{fileDateTime.ToString()}");                           
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Error in cleaning the disk : DeleteFilesNotInMP :: {e.Message}");
            }
        }
    }
}
