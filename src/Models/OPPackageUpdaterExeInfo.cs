/*
 * Same fields as the application package record, but public, describing the updater executable
 * download.
 */
namespace DorreZo.Models
{
    public class OPPackageUpdaterExeInfo
    {
        public string Name { get; set; }
        public string PackageDownloadURL { get; set; }
        public string PackageLocalURL { get; set; }
        public long FileSize { get; set; }
        public string Version { get; set; }
        public string Error { get; set; }
    }
}
