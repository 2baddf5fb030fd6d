/*
 * Describes one application update package: name, remote and local locations, size, version and an
 * error text.
 */
namespace DorreZo.Models
{
    class OPApplicationUpdatePackageInfo
    {
        public string Name { get; set; }        
        public string PackageDownloadURL { get; set; }
        public string PackageLocalURL { get; set; }
        public long FileSize { get; set; }
        public string Version { get; set; }
        public string Error { get; set; }
    }
}
