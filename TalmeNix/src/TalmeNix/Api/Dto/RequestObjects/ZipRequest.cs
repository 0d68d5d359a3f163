/*
 * Carries the files to zip; the list starts null, not empty.
 */
using System.Collections.Generic;
using TalmeNix.Api.Dto.Entities;

namespace TalmeNix.Api.Dto.RequestObjects
{
    public class ZipRequest
    {
        public List<File> files;
    }
}
