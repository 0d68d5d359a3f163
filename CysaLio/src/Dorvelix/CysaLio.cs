/*
 * Runs one transfer end to end on a background thread. It fetches the user for the login token,
 * initializes a transfer with the constructor's settings, and uploads each queued file in order
 * through a fresh CysaLioEngine. It then completes the transfer, fetches the recipient links and
 * raises UploadComplete. Progress from each engine becomes a transfer-wide figure by adding the
 * bytes of files already finished. Any exception is logged and raised through UploadException
 * instead of escaping the thread, and a cancel makes the worker call ApiTransferCancel instead of
 * completing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalroVel.Api.Dto.ResponseObjects;
using TalroVel.Connector;
using static TalroVel.PublicCommonConst;
using CysaLio;
using log4net;

namespace Dorvelix
{
    public class CysaLio
    {
        /// <summary>
        /// Set by CancelUpload on the caller's thread and read by the worker before each file and
        /// after the loop.
        /// </summary>
        private bool cancelled;

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Replaced for every file, so CancelUpload reaches only the engine of the file being sent.
        /// </summary>
        private CysaLioEngine _engine;

        private long _bytesTotal;
        /// <summary>
        /// Sum of the lengths of the files already finished, used as the base for transfer-wide
        /// progress.
        /// </summary>
        private long _bytesSucessfullyUploaded;

        private readonly string _logintoken;
        private readonly string _transferPassword;
        private readonly string _to;
        private readonly string _subject;
        private readonly string _message;
        private readonly int _days;
        private readonly bool _notify;
        private readonly bool _confirmation;
        private readonly Sources _source;
        private readonly string _sourceDetails;
        private readonly DorvelixEnvironment _environment;

        /// <summary>
        /// All three events are raised on the upload thread, not on the thread that called
        /// StartUpload.
        /// </summary>
        public delegate void UploadCompleteEventHandler(string transferid, string transferUrl, IList<TransferRecipient> recipients);

        public delegate void UploadProgressEventHandler(long bytesUploaded, long bytesTotal, long bytesPerSec);

        public delegate void UploadExceptionEventHandler(Exception exception);

        public event UploadCompleteEventHandler UploadComplete;

        public event UploadProgressEventHandler UploadProgress;

        public event UploadExceptionEventHandler UploadException;

        /// <summary>
        /// The worker enumerates this list, so adding a file after StartUpload can make its foreach
        /// throw InvalidOperationException.
        /// </summary>
        private readonly List<FMFile> files = new List<FMFile>();


        /// <summary>
        /// The constructor only stores settings. Nothing calls the API until StartUpload.
        /// </summary>
        public CysaLio(string Logintoken, string To, string Subject, string Message, bool Notify, bool Confirmation, int Days, string TransferPassword = "", Sources Source = Sources.NET, string SourceDetails = "", DorvelixEnvironment environment = DorvelixEnvironment.Release)
        {
            _logintoken = Logintoken;
            _to = To;
            _subject = Subject;
            _message = Message;
            _days = Days;
            _transferPassword = TransferPassword;
            _notify = Notify;
            _confirmation = Confirmation;
            _source = Source;
            _sourceDetails = SourceDetails;
            _environment = environment;

        }

        public void AddFileToUploadQueue(FMFile file)
        {
            files.Add(file);
        }

        public void StartUpload()
        {
            // Returns at once, and each call starts a new thread. The outcome arrives only through
            // the events.
            new System.Threading.Thread(UploadThread).Start();
        }

        void UploadThread()
        {

            try
            {
                // The user record supplies the sender email that the transfer initialization
                // needs.
                var user = ApiUserGet.Invoke(_logintoken, false, _environment);
                var init = ApiTransferInitialize.Invoke(_logintoken, user.user.email, _to, _subject, _message, _transferPassword, _days, _notify, _confirmation, _source.ToString(), _sourceDetails, false, _environment);

                _bytesSucessfullyUploaded = 0;
                // The total is fixed before any upload. For example, files of 3 MB and 5 MB give 8
                // MB.
                _bytesTotal = files.Sum(f => f.File.Length);

                foreach (var fileToSend in files)
                {
                    // A cancel during a file stops that file's engine, and the loop then leaves
                    // here at the next pass.
                    if (cancelled)
                    {
                        log.Info("Upload cancelled by user");
                        break;
                    }
                    _engine = new CysaLioEngine();
                    _engine.NotifyProgress += SingleFile_NotifyProgress;
                    // Serial upload with a 10 MiB chunk cap, a limit of 10 failed chunks, and a 5
                    // MiB first chunk.
                    _engine.UploadFile(fileToSend, new Uri(init.transferurl), init.transferid, init.transferkey, 1024 * 1024 * 10, 10, 1024 * 1024 * 5);
                    // The full length is added only after the engine returns, moving the progress
                    // base on to the next file.
                    _bytesSucessfullyUploaded += fileToSend.File.Length;
                }
                // A cancel that arrives after the last file still cancels the transfer rather than
                // completing it.
                if (cancelled)
                {
                    ApiTransferCancel.Invoke(init.transferid, init.transferkey, false, _environment);
                    return;
                }
                var complete = ApiTransferComplete.Invoke(init.transferid, init.transferkey, false, _environment);

                log.Info("Upload of all files complete. TransferId: " + init.transferid);
                var recipients = ApiTransferRecipientsGet.Invoke(_logintoken, init.transferid, false, _environment);
                log.Info("Acquired " + recipients.recipients.Count + " transfer recipient links: ");
                foreach (var recipient in recipients.recipients)
                {
                    log.DebugFormat("{0}: {1} / {2}",
                        init.transferid,
                        recipient.email,
                        recipient.downloadlink
                        );
                }
                // The URL passed on is the download URL returned by the completion call, not the
                // upload URL.
                UploadComplete?.Invoke(init.transferid, complete.downloadurl, recipients.recipients);
            }
            catch (Exception err)
            {
                log.Error(err);
                UploadException?.Invoke(err);
            }
        }

        /// <summary>
        /// Example: with 3 MB already finished and 2 MB sent of the current 5 MB file, the event
        /// reports 5 MB of 8 MB. The speed is the current file's own average.
        /// </summary>
        private void SingleFile_NotifyProgress(long fileBytesSent, long fileSize, long fileAverageBps)
        {
            UploadProgress?.Invoke(_bytesSucessfullyUploaded + fileBytesSent, _bytesTotal, fileAverageBps);
        }

        public void CancelUpload()
        {
            _engine?.Cancel();
            cancelled = true;
            log.Info("Upload cancelled by user");
        }

        public long BytesTotal
        {
            get { return _bytesTotal; }
        }

        public long BytesUploaded
        {
            get {  return _bytesSucessfullyUploaded; }
        }

        public long Days
        {
            get { return _days; }
        }

        public long FileCount
        {
            // Reports 0 if the list is null.
            get { return files != null ? files.Count : 0; }
        }

        /// <summary>
        /// Returns each upload path that occurs more than once, compared case-insensitively under
        /// the current culture. Each path is listed once, with backslashes and sorted. For
        /// "a/B.txt" and "A/b.txt" it returns "A\b.txt", the spelling of the later duplicate.
        /// </summary>
        public List<string> GetDuplicateFilenames()
        {
            var filenames = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
            var allFilenames = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);

            foreach (var file in files)
            {
                // This call also normalizes each file's PathInUpload in place.
                var path = file.GetPathAndFileNameInUpload();
                if (!allFilenames.Add(path))
                    filenames.Add(path.Replace('/', '\\'));
            }
            return filenames.OrderBy(x => x).ToList();
        }
    }
}
