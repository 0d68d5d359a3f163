/*
 * API response listing files that have thumbnails; the list starts null.
 */
using TalmeNix.Api.Dto.Entities;
using System.Collections.Generic;

namespace TalmeNix.Api.Dto.ResponseObjects
{
    public class FileserverThumbnailListResponse : BaseResponse
    {
        public List<File> filesWithThumbnails;
    }
}
