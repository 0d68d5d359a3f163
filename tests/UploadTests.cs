/*
 * Runs the uploader classes Dorvelix.CysaLio, CysaLioEngine and FMFile against the service started
 * by StandIn. Each test makes temporary files of given sizes, and Dispose deletes them. The
 * whole-transfer tests subscribe to UploadProgress, UploadComplete and UploadException before
 * calling StartUpload, then wait a limited time for a result. The engine tests call UploadFile or
 * UploadFileParallel directly, using a transfer that was started without a login. The last two
 * tests check names only and never contact the service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CysaLio;
using Dorvelix;
using TalroVel.Api;
using TalroVel.Api.Dto.ResponseObjects;
using Xunit;
using static Tests.ConnectorTests;
using Talme = TalmeNix.Connector;
using Talro = TalroVel.Connector;

namespace Tests
{
    /// <summary>
    /// The uploader: the upload queue's names, and uploads through the stand-in's file receiver.
    /// </summary>
    public class UploadTests : IDisposable
    {
        /// <summary>
        /// Paths are recorded as they are made, so Dispose removes them even when an assertion
        /// fails.
        /// </summary>
        private readonly List<string> _tempFiles = new List<string>();

        public UploadTests()
        {
            StandIn.Start();
        }

        public void Dispose()
        {
            _tempFiles.ForEach(File.Delete);
        }

        private string TempFile(int size)
        {
            var path = Path.GetTempFileName();
            _tempFiles.Add(path);
            var data = new byte[size];
            // Seeding Random with the size makes the contents the same for any given size.
            new Random(size).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        private static FMFile Queued(string path, string pathInUpload = null, string displayName = null)
        {
            // Wraps the path in Pri.LongPath.FileInfo, which FMFile needs and which hands
            // everything on to System.IO.FileInfo.
            return new FMFile { File = new Pri.LongPath.FileInfo(path), PathInUpload = pathInUpload, DisplayName = displayName };
        }

        private static Dorvelix.CysaLio NewUpload(string token, string subject)
        {
            // The recipients are one comma-separated string, which the service splits into two
            // recipients, as the first test shows.
            return new Dorvelix.CysaLio(token, "kari@example.com, per@example.com", subject, "Here they are", true, true, 5, environment: Local);
        }

        [Fact]
        public void UploadsTheQueueAsOneTransferWithProgressAndRecipientLinks()
        {
            var report = TempFile(300000);
            var empty = TempFile(0);
            var upload = NewUpload(Login(Anna, AnnaPassword), "Files");
            // The backslash in the path is stored as a forward slash, as the file names checked
            // below show.
            upload.AddFileToUploadQueue(Queued(report, @"docs\2024"));
            upload.AddFileToUploadQueue(Queued(empty));
            var progress = new List<long>();
            string transferId = null, transferUrl = null;
            IList<TransferRecipient> recipients = null;
            Exception error = null;
            var done = new ManualResetEventSlim();
            // Each progress call records the bytes still to send, so the last value must be 0.
            upload.UploadProgress += (sent, total, bps) => progress.Add(total - sent);
            upload.UploadComplete += (id, url, links) => { transferId = id; transferUrl = url; recipients = links; done.Set(); };
            upload.UploadException += e => { error = e; done.Set(); };
            upload.StartUpload();

            // The handlers set the event on completion or on error; 30 seconds is the cap.
            Assert.True(done.Wait(30000));
            Assert.Null(error);
            Assert.Equal(0, progress.Last());
            Assert.EndsWith("/" + transferId, transferUrl);
            Assert.Equal(new[] { "kari@example.com", "per@example.com" }, recipients.Select(r => r.email));
            Assert.All(recipients, r => Assert.Contains(transferId, r.downloadlink));
            var files = Talro.ApiTransferGet.Invoke(transferId, env: Local).transfer.files.OrderBy(f => f.filesize).ToList();
            // Sorting by size puts the empty file first, and the larger file's name carries its
            // docs/2024/ prefix.
            Assert.Equal(new[] { Path.GetFileName(empty), "docs/2024/" + Path.GetFileName(report) }, files.Select(f => f.filename));
            Assert.Equal(File.ReadAllBytes(empty), TalroVel.Communication.Http.DownloadBytes(files[0].downloadurl));
            Assert.Equal(File.ReadAllBytes(report), TalroVel.Communication.Http.DownloadBytes(files[1].downloadurl));
        }

        [Fact]
        public void CancelledUploadCancelsTheTransferAndNeverCompletes()
        {
            var token = Login(Anna, AnnaPassword);
            var upload = NewUpload(token, "Cancelled upload");
            // 40 MiB is 41,943,040 bytes, so the upload is still running when the first progress
            // event cancels it.
            upload.AddFileToUploadQueue(Queued(TempFile(40 * 1024 * 1024)));
            upload.AddFileToUploadQueue(Queued(TempFile(1000)));
            var completed = false;
            upload.UploadProgress += (sent, total, bps) => upload.CancelUpload();
            upload.UploadComplete += (id, url, links) => completed = true;
            upload.StartUpload();

            TalmeNix.Api.Dto.Entities.Transfer transfer = null;
            // Polls up to 100 times at 100 ms, about 10 seconds, until the service reports the
            // transfer as Cancelled.
            for (var i = 0; i < 100 && transfer?.status != "Cancelled"; i++)
            {
                Thread.Sleep(100);
                transfer = Talme.ApiTransferSentGet.Invoke(token, env: Local).transfers.FirstOrDefault(t => t.subject == "Cancelled upload");
            }
            Assert.Equal("Cancelled", transfer?.status);
            // No file was stored, because the upload was cancelled before any file finished.
            Assert.Empty(transfer.files);
            Assert.False(completed);
        }

        [Fact]
        public void RefusedLoginTokenEndsInUploadException()
        {
            // The service refuses the made-up token, and the failure reaches the UploadException
            // handler as a DorvelixApiException.
            var upload = NewUpload("not-a-token", "Refused");
            upload.AddFileToUploadQueue(Queued(TempFile(10)));
            Exception error = null;
            var done = new ManualResetEventSlim();
            upload.UploadException += e => { error = e; done.Set(); };
            upload.StartUpload();

            Assert.True(done.Wait(10000));
            Assert.Equal("The login token is not valid", Assert.IsType<DorvelixApiException>(error).DorvelixErrorMessage);
        }

        [Fact]
        public void UploadsOneFileInParallelChunks()
        {
            var file = TempFile(300000);
            var init = Talro.ApiTransferInitialize.Invoke(null, "guest@example.com", "kari@example.com", env: Local);
            // With 64 KiB chunks, 300,000 bytes make four full chunks of 65,536 and a last one of
            // 37,856.
            new CysaLioEngine().UploadFileParallel(Queued(file), new Uri(init.transferurl), init.transferid, init.transferkey, 64 * 1024, 3, 4);

            var stored = Talro.ApiTransferGet.Invoke(init.transferid, env: Local).transfer.files.Single();
            Assert.Equal(File.ReadAllBytes(file), TalroVel.Communication.Http.DownloadBytes(stored.downloadurl));

            // A cancelled upload stops without an error.
            var cancelled = new CysaLioEngine();
            // Cancelling before the upload starts makes it return without throwing.
            cancelled.Cancel();
            cancelled.UploadFileParallel(Queued(file), new Uri(init.transferurl), init.transferid, init.transferkey, 64 * 1024, 3, 4);
        }

        [Fact]
        public void ChunksThatTheServerRefusesAreSentAgainUpToTheLimit()
        {
            var init = Talro.ApiTransferInitialize.Invoke(null, "guest@example.com", "kari@example.com", env: Local);
            // The wrong key makes the service refuse each chunk; after the retry limit a plain
            // Exception is thrown.
            var error = Assert.Throws<Exception>(() => new CysaLioEngine().UploadFile(Queued(TempFile(1000)), new Uri(init.transferurl), init.transferid, "wrong-key", maxRetryAttempts: 2));
            Assert.StartsWith("Unable to upload chunk", error.Message);
            // Even an empty file sends a chunk, so it fails the same way.
            error = Assert.Throws<Exception>(() => new CysaLioEngine().UploadFile(Queued(TempFile(0)), new Uri(init.transferurl), init.transferid, "wrong-key", maxRetryAttempts: 2));
            Assert.StartsWith("Unable to upload chunk", error.Message);
        }

        [Fact]
        public void NamesAFileByItsPathInTheUploadAndItsDisplayName()
        {
            Assert.Equal("plan.txt", Queued("plan.txt").GetPathAndFileNameInUpload());
            Assert.Equal("docs/2024/plan.txt", Queued("plan.txt", @"docs\2024").GetPathAndFileNameInUpload());
            // The display name replaces the file name, and the trailing slash of the path is not
            // doubled.
            Assert.Equal("docs/Shown.txt", Queued("plan.txt", "docs/", "Shown.txt").GetPathAndFileNameInUpload());
        }

        [Fact]
        public void ListsEachDuplicateNameInTheQueueOnceIgnoringCase()
        {
            // No environment is given here, since the test only checks names and never uploads.
            var upload = new Dorvelix.CysaLio("token", "kari@example.com", "s", "m", false, false, 1);
            upload.AddFileToUploadQueue(Queued("a.txt", "Docs"));
            upload.AddFileToUploadQueue(Queued("A.TXT", "docs"));
            upload.AddFileToUploadQueue(Queued("a.txt", @"DOCS\"));
            upload.AddFileToUploadQueue(Queued("b.txt", "docs"));
            upload.AddFileToUploadQueue(Queued("x.bin", "docs", "B.txt"));
            // Paths and names are compared ignoring case and any trailing separator, so three
            // entries clash as a.txt, and x.bin shown as B.txt clashes with b.txt; each clash is
            // listed once with a backslash separator.
            Assert.Equal(new[] { @"docs\A.TXT", @"docs\B.txt" }, upload.GetDuplicateFilenames());
        }
    }
}
