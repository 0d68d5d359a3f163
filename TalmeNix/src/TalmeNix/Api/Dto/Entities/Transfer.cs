/*
 * Holds one transfer as the API returns it: sender, recipients, subject and message, dates,
 * status, URLs, size, custom fields, compressed-file and torrent details, files, downloads and
 * fileserver data.
 */
using System.Collections.Generic;

namespace TalmeNix.Api.Dto.Entities
{
    public class Transfer
    {
        public string from;
        /// <summary>
        /// All four lists on a new Transfer start empty, not null.
        /// </summary>
        public List<string> to = new List<string>();
        public string subject;
        public string message;
        public long expiredate;
        public long sentdate;
        public bool? notify;
        public string status;
        public string id;
        public string url;
        public long? size;
        public string customlogourl;
        public List<CustomField> customfields = new List<CustomField>();
        public string compressedfileurl;
        public string compressedfilestatus;
        public string compressedfileformat;
        public string torrentstatus;
        public string torrenturl;
        public List<File> files = new List<File>();
        public int days;
        public bool isexpired;
        public List<Download> downloads = new List<Download>();
        public string source;
        public string key;
        public string fileserver;
        public string fileserverurl;
        public string footertext;
        public int? containsmorefiles;
    }
}
