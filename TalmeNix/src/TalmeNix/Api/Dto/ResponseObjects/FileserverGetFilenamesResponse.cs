/*
 * API response listing the files on a fileserver, empty by default.
 */
using System.Collections.Generic;
using TalmeNix.Api.Dto.Entities;

namespace TalmeNix.Api.Dto.ResponseObjects
{
    public class FileserverGetFilenamesResponse : BaseResponse
    {
        public List<File> files = new List<File>();
    }
}
