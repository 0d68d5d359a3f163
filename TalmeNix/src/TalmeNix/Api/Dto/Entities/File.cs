/*
 * Describes one file: name and size, download and preview URLs, type and category, thumbnail
 * flags, MD5 checksum, owning transfer id and its downloads.
 */
using System.Collections.Generic;

namespace TalmeNix.Api.Dto.Entities
{
    public class File
    {
        public string filename;
        public long filesize;
        public string downloadurl;
        public string fileid;
        public string previewurl;
        public bool? hascustompreview;
        public string filesizestring;
        public string filetype;
        public string filetypedescription;
        public string category;
        public string smallpreview;
        public string mediumpreview;
        public string largepreview;
        public bool? hascustomthumbnail;
        public string transferid;
        public string md5;
        /// <summary>
        /// Starts as an empty list rather than null on a new File.
        /// </summary>
        public List<Download> downloads = new List<Download>();
    }
}
