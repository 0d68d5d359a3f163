using System.IO;
using CysaLio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The uploader: the upload queue's names, and uploads through the stand-in's file receiver.
    /// </summary>
    public class UploadTests
    {
        private static FMFile Queued(string name, string pathInUpload = null, string displayName = null)
        {
            return new FMFile { File = new Pri.LongPath.FileInfo(Path.Combine(Path.GetTempPath(), name)), PathInUpload = pathInUpload, DisplayName = displayName };
        }

        [Fact]
        public void NamesAFileByItsPathInTheUploadAndItsDisplayName()
        {
            Assert.Equal("plan.txt", Queued("plan.txt").GetPathAndFileNameInUpload());
            Assert.Equal("docs/2024/plan.txt", Queued("plan.txt", @"docs\2024").GetPathAndFileNameInUpload());
            Assert.Equal("docs/Shown.txt", Queued("plan.txt", "docs/", "Shown.txt").GetPathAndFileNameInUpload());
        }

        [Fact]
        public void ListsEachDuplicateNameInTheQueueOnceIgnoringCase()
        {
            var upload = new Dorvelix.CysaLio("token", "kari@example.com", "s", "m", false, false, 1);
            upload.AddFileToUploadQueue(Queued("a.txt", "Docs"));
            upload.AddFileToUploadQueue(Queued("A.TXT", "docs"));
            upload.AddFileToUploadQueue(Queued("a.txt", @"DOCS\"));
            upload.AddFileToUploadQueue(Queued("b.txt", "docs"));
            upload.AddFileToUploadQueue(Queued("x.bin", "docs", "B.txt"));
            Assert.Equal(new[] { @"docs\A.TXT", @"docs\B.txt" }, upload.GetDuplicateFilenames());
        }
    }
}
