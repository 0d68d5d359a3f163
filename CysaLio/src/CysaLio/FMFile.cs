/*
 * Describes one local file queued for upload and builds its forward-slash path inside the
 * transfer, where an optional display name replaces the file's own name.
 */
using Pri.LongPath;
using static TalroVel.PublicCommonConst;

namespace CysaLio
{
    public class FMFile
    {
        public FileInfo File { get; set; }
        public string PathInUpload { get; set; }
        public UploaderFileType FileType { get; set; }
        public string DisplayName { get; set; }

        /// <summary>
        /// Example: PathInUpload "docs\sub" with no DisplayName gives "docs/sub/report.pdf", and an
        /// empty path gives just the name. PathInUpload itself is rewritten to the normalized form.
        /// </summary>
        public string GetPathAndFileNameInUpload()
        {
            if (string.IsNullOrEmpty(PathInUpload))
            {
                return string.IsNullOrEmpty(DisplayName) ? File.Name : DisplayName;
            }
            PathInUpload = PathInUpload.Replace("\\", "/");
            if (!PathInUpload.EndsWith("/"))
            {
                PathInUpload = PathInUpload + "/";
            }
            return PathInUpload + (string.IsNullOrEmpty(DisplayName) ? File.Name : DisplayName);
        }
    }
}
