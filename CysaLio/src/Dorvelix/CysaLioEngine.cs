/*
 * Uploads one file to the transfer's upload URL in chunks, each sent as a hand-written HTTP/1.1
 * multipart POST over a raw TCP or TLS socket, tunnelled through the system proxy for https when
 * one applies. UploadFile sends chunks one after another and resizes each next chunk to aim at
 * about 30 seconds per chunk. UploadFileParallel splits the file into fixed chunks and sends
 * several at once, retrying each one on its own. Both read bytes with ReadChunk, post them with
 * WriteChunkAndGetResponse, and count a response containing "200 OK" as success. Progress events
 * are throttled to one per 150 ms and carry a smoothed speed, with shared counters guarded by
 * _pendingChunksLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using TalroVel;
using static TalroVel.PublicCommonConst;
using CysaLio;
using CysaLio.Proxy;
using CysaLio.Proxy.Models;
using log4net;
using Pri.LongPath;

namespace Dorvelix
{
    public class CysaLioEngine
    {
        /// <summary>
        /// Start of the current file's upload. It is the base for the average speed and for the
        /// first progress throttle.
        /// </summary>
        private DateTime _startTime = DateTime.Now;
        /// <summary>
        /// _chunks is set only by the parallel path and sent as the chunk count. _chunksize is the
        /// current chunk length and _chunksizeMax its cap.
        /// </summary>
        private int _chunks, _chunksize, _chunksizeMax;
        private DateTime? _lastNotification;
        private DateTime _chunkStartTime;
        /// <summary>
        /// Bytes of chunks the server accepted. Parallel threads add to it with Interlocked.
        /// </summary>
        private long _totalSuccessfullyUploadedBytes;
        /// <summary>
        /// Null until the first speed sample, then a smoothed average.
        /// </summary>
        private long? _averageBps;
        /// <summary>
        /// In the serial path this counts refused chunks for the whole file. It is not reset on
        /// success, so the retry limit spans the file.
        /// </summary>
        private int _failedChunks;
        private int _maxRetryAttempts;

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set by Cancel from another thread. It is checked only between chunks, so a chunk being
        /// sent still finishes.
        /// </summary>
        private bool cancelled;
        private FMFile _fileToSend;
        /// <summary>
        /// Computed once per file and used both in the query string and in the Content-Disposition
        /// filename.
        /// </summary>
        private string _urlEncodedPathAndFilename;
        private Uri _uploadUrl;
        private string _uploadId;
        private string _uploadKey;
        /// <summary>
        /// New for every upload call and sent as fileid with every chunk of this file.
        /// </summary>
        private Guid _fileId;

        /// <summary>
        /// Hex digits only, so its character count equals its byte count in the Content-Length sum.
        /// </summary>
        private readonly string BOUNDARY = Guid.NewGuid().ToString("N");
        private const string CONTENTLENGTH = "Content-Length: ";
        private const string PREFIX = "--";
        /// <summary>
        /// Chunks still being sent. Their partial uploaded counts feed the speed estimate.
        /// </summary>
        private List<FMFileChunk> _pendingChunks = new List<FMFileChunk>();
        private object _pendingChunksLock = new object();

        /// <summary>
        /// Weight of the newest speed sample against the previous average.
        /// </summary>
        private const double SMOOTHING_FACTOR = 0.7;

        public delegate void FileProgressEventHandler(long fileBytesSent, long fileSize, long averageBps);

        public event FileProgressEventHandler NotifyProgress;

        /// <summary>
        /// Serial upload. Every chunk is sent at the current confirmed offset, and its send time
        /// sets the size of the next chunk, up to chunkSizeMax.
        /// </summary>
        public void UploadFile(FMFile fileToSend, Uri uploadUrl, string transferId, string transferKey, int chunkSizeMax = 10 * 1024 * 1024, int maxRetryAttempts = 10, int initialChunkSize = 5 * 1024 * 1024)
        {
            _fileToSend = fileToSend;
            // UrlEncode turns a space into '+' and '/' into "%2f", so "my dir/a b.txt" is sent as
            // "my+dir%2fa+b.txt".
            _urlEncodedPathAndFilename = HttpUtility.UrlEncode(_fileToSend.GetPathAndFileNameInUpload(), Encoding.UTF8);
            _uploadUrl = uploadUrl;
            _uploadId = transferId;
            _uploadKey = transferKey;


            _fileId = Guid.NewGuid();
            _chunksizeMax = chunkSizeMax;
            _chunksize = initialChunkSize;
            _startTime = DateTime.Now;
            _totalSuccessfullyUploadedBytes = 0;
            _failedChunks = 0;
            _maxRetryAttempts = maxRetryAttempts;


            // A 0-byte file would skip the loop below (0 < 0 is false), so one empty chunk is sent
            // to create it on the server, again after each refusal until the retries run out.
            if (_fileToSend.File.Length == 0)  //Special case for 0-bytes files.
            {
                var failedBefore = -1;
                while (!cancelled && failedBefore != _failedChunks)
                {
                    failedBefore = _failedChunks;
                    UploadChunkSerial();
                }
            }

            // A refused chunk leaves the offset unchanged, so the same range is sent again. Once
            // failures pass the limit, UploadChunkSerial throws, which ends this loop.
            while (!cancelled && _totalSuccessfullyUploadedBytes < _fileToSend.File.Length)
            {
                UploadChunkSerial();
            }
            // A final report with no chunk gives the confirmed total, which equals the file length
            // after a full upload. It bypasses the 150 ms throttle.
            NotifyFileProgress(null, 0);
        }


        /// <summary>
        /// Parallel upload with a fixed chunk size. Each chunk is identified by index and may be
        /// retried up to maxRetryAttempts times on its own.
        /// </summary>
        public void UploadFileParallel(FMFile fileToSend, Uri uploadUrl, string transferId, string transferKey, int chunkSize = 10 * 1024 * 1024, int maxRetryAttempts = 10, int parallelChunks = 4)
        {
            _fileToSend = fileToSend;
            _urlEncodedPathAndFilename = HttpUtility.UrlEncode(_fileToSend.GetPathAndFileNameInUpload(), Encoding.UTF8);
            _uploadUrl = uploadUrl;
            _uploadId = transferId;
            _uploadKey = transferKey;


            _fileId = Guid.NewGuid();
            // The cap equals the chunk size, so offsets computed from an index stay fixed, and the
            // same value is sent as chunksize.
            _chunksizeMax = _chunksize = chunkSize;
            _startTime = DateTime.Now;
            _totalSuccessfullyUploadedBytes = 0;
            _failedChunks = 0;
            _maxRetryAttempts = maxRetryAttempts;

            // Example: a 25 MiB file with 10 MiB chunks gives ceil(2.5) = 3 indexes: 0, 1 and 2.
            _chunks = GetChunkCount();
            var indexes = Enumerable.Range(0, _chunks).ToList();

            try
            {
                Parallel.ForEach(indexes, new ParallelOptions { MaxDegreeOfParallelism = parallelChunks }, (int c) =>
                {
                    var success = false;
                    var retry = 0;
                    while (!success && retry < _maxRetryAttempts)
                    {
                        // Throwing here makes Parallel.ForEach stop starting chunks. The
                        // cancellation is caught below and not rethrown.
                        if (cancelled) throw new OperationCanceledException();
                        success = UploadChunkParallel(c);
                        retry++;
                        if (!success) log.DebugFormat("Uploading chunk {0} of {1} (total length {2} bytes) attempt {3} FAILED",  c, _fileToSend.File.Name, _fileToSend.File.Length, retry);
                    }

                    // One chunk that exhausts its retries fails the whole file.
                    if (!success) throw new Exception($@"Unable to upload chunk {c} of {_fileToSend.File.Name} (total length {_fileToSend.File.Length} bytes) tried {retry} times");
                });

                NotifyFileProgress(null, 0);
            }
            // Parallel.ForEach hands on the chunks' OperationCanceledException inside an AggregateException.
            catch (AggregateException e) when (e.InnerExceptions.All(x => x is OperationCanceledException))
            {
                log.Debug("Parallel upload cancelled for upload " + _uploadId);
            }
            catch (Exception e)
            {
                // A mix of cancellations and real failures also lands here and is rethrown.
                log.Error("Parallel upload exception for upload " + _uploadId + " file " + _fileToSend.File.Name, e);
                throw;
            }
        }

        private int GetChunkCount()
        {
            // 0-bytes file special case.
            if (_fileToSend.File.Length == 0)
                return 1;

            // With a 0-byte file this returns 1, so Enumerable.Range still yields one index and
            // one empty chunk is posted.
            return (int)Math.Ceiling(_fileToSend.File.Length / (double)_chunksize);
        }

        public void Cancel()
        {
            cancelled = true;
        }

        /// <summary>
        /// Example: chunk 2 of a 25 MiB file with 10 MiB chunks starts at 20 MiB and has min(25,
        /// 30) − 20 = 5 MiB.
        /// </summary>
        private bool UploadChunkParallel(long chunkNumber)
        {
            var start = chunkNumber * _chunksize;
            var chunkSize = Math.Min(_fileToSend.File.Length, start + _chunksize) - start;

            var data = ReadChunk(start, chunkSize);
            var chunk = new FMFileChunk {number = chunkNumber};
            // The chunk is registered before sending so its partial bytes count toward the speed,
            // and it is removed once a response arrives.
            AddPendingChunk(chunk);
            var result = WriteChunkAndGetResponse(data, chunk);
            RemovePendingChunk(chunk);

            if (result.Contains("200 OK"))
            {
                // Only full chunks the server accepted are added. Interlocked is used because
                // chunks finish on several threads.
                Interlocked.Add(ref _totalSuccessfullyUploadedBytes, data.Length);
                return true;
            }

            log.DebugFormat("Server response : {0}", result.Replace(Environment.NewLine, " | "));
            return false;
        }

        /// <summary>
        /// Sends one chunk at the confirmed offset. The retry limit is checked first, so the call
        /// after the limit is passed throws before sending anything.
        /// </summary>
        private void UploadChunkSerial()
        {
            if (_failedChunks > _maxRetryAttempts)
            {
                throw new Exception("Unable to upload chunk [" + _totalSuccessfullyUploadedBytes + "-" + _chunksize + "] of " + _fileToSend.File.Name + ". Tried " + _maxRetryAttempts + " but failed.");
            }
            try
            {
                _chunkStartTime = DateTime.Now;

                // Clamps the chunk to the bytes left. With 3 MiB remaining and a 5 MiB chunk size,
                // 3 MiB is sent. A 0-byte file gives 0 and an empty body.
                _chunksize = (int)Math.Min(_chunksize, _fileToSend.File.Length - _totalSuccessfullyUploadedBytes);

                var data = ReadChunk(_totalSuccessfullyUploadedBytes, _chunksize);
                var chunk = new FMFileChunk();
                AddPendingChunk(chunk);
                var result = WriteChunkAndGetResponse(data, chunk);
                RemovePendingChunk(chunk);
                if (result.Contains("200 OK"))
                {
                    // After the clamp, _chunksize equals the number of bytes just sent.
                    _totalSuccessfullyUploadedBytes += _chunksize;
                    var timeUsed = DateTime.Now.Subtract(_chunkStartTime);
                    // Scales toward 30 seconds per chunk. A 5 MiB chunk that took 10 s gives 15
                    // MiB, capped at 10 MiB by default. One that took 60 s gives 2.5 MiB.
                    int nextChunkSize = (int)(_chunksize * (30000d / timeUsed.TotalMilliseconds));
                    // A zero or negative result from the cast falls back to the cap on the next
                    // line.
                    if (nextChunkSize <= 0)
                    {
                        nextChunkSize = int.MaxValue;
                    }
                    _chunksize = Math.Min(_chunksizeMax, nextChunkSize);

                }
                else
                {
                    // The offset and size stay the same, so the next call resends this same range.
                    _failedChunks++;
                    log.Debug(string.Format("Server response : {0}", result.Replace(Environment.NewLine, " | ")));
                    log.Debug("Uploading bytes " + _totalSuccessfullyUploadedBytes + "-" + _chunksize + " of " + _fileToSend.File.Name + " (" + _fileToSend.File.Length + " bytes) FAILED");
                }
            }
            catch (Exception err)
            {
                log.Error("uploadChunk() Exception: '" + err.Message + "'", err);
                throw;
            }
        }

        private void AddPendingChunk(FMFileChunk chunk)
        {
            lock (_pendingChunksLock)
            {
                _pendingChunks.Add(chunk);
            }
        }

        private void RemovePendingChunk(FMFileChunk chunk)
        {
            lock (_pendingChunksLock)
            {
                _pendingChunks.Remove(chunk);
            }
        }

        /// <summary>
        /// Opens a new handle for each chunk with FileShare.ReadWrite, so parallel threads do not
        /// share a file position.
        /// </summary>
        private byte[] ReadChunk(long start, long count)
        {
            if (count < 1)
                return new byte[0]; // 0 bytes body not allowed.

            using (var fs = _fileToSend.File.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Seek(start, SeekOrigin.Begin);
                var b = new byte[count];
                fs.Read(b, 0, b.Length);

                return b;
            }
        }

        /// <summary>
        /// Opens a fresh connection for this chunk and writes the request headers and multipart
        /// body. Then it reads the whole reply and returns it as raw text for the caller to check
        /// for "200 OK".
        /// </summary>
        private string WriteChunkAndGetResponse(byte[] data, FMFileChunk chunk)
        {
            using (var stream = GetUploadStream())
            using (var writer = new StreamWriter(stream))
            {
                #region [ Calculate content length, add MD5 and number of needed chunks to url. Chunk number in loglines before upload.]

                // Content-Length must match the body bytes exactly. The pieces are summed in the
                // same order they are written below. With a two-character newline and a
                // 32-character boundary, the fixed parts add 80 bytes to the disposition line and
                // the data.
                long contentLength = 0;
                contentLength += PREFIX.Length;
                contentLength += BOUNDARY.Length;
                contentLength += Environment.NewLine.Length;
                contentLength += ("Content-Disposition: form-data; name=\"fmChunk\"; filename=\"" + _urlEncodedPathAndFilename + "\"").Length;
                contentLength += Environment.NewLine.Length;
                contentLength += Environment.NewLine.Length;
                contentLength += data.Length;
                contentLength += Environment.NewLine.Length;
                contentLength += PREFIX.Length;
                contentLength += BOUNDARY.Length;
                contentLength += PREFIX.Length;
                contentLength += Environment.NewLine.Length;
                var md5 = PublicCommonUtil.MD5(data);
                // All file and transfer metadata travels in the query string. md5 is computed over
                // this chunk's bytes only.
                var suffix = _uploadUrl.AbsolutePath + "?thefilename=" + _urlEncodedPathAndFilename + "&totalsize=" + _fileToSend.File.Length + "&transferid=" + _uploadId + "&transferkey=" + _uploadKey + "&fileid=" + _fileId.ToString("N") + "&md5=" + HttpUtility.UrlEncode(md5);
                if (_fileToSend.FileType != UploaderFileType.Normal)
                    suffix += string.Format("&filetype={0}", _fileToSend.FileType);
                // Parallel chunks are identified by index, count and nominal size, so the shorter
                // last chunk reports the full size. Serial chunks are identified by byte offset.
                if (chunk.number != null)
                    suffix += "&chunk=" + chunk.number.Value + "&chunks=" + _chunks + "&chunksize=" + _chunksize;
                else
                    suffix += "&chunkpos=" + _totalSuccessfullyUploadedBytes;

                // The transfer key is masked in the log line.
                log.Debug("Uploading to " + _uploadUrl.Scheme + "://" + _uploadUrl.Host + (string.IsNullOrEmpty(_uploadKey) ? suffix : suffix.Replace(_uploadKey, "***")));
                writer.WriteLine("POST " + suffix + " HTTP/1.1");
                writer.WriteLine("Host: " + _uploadUrl.Host);
                writer.WriteLine("User-Agent: CysaLio v3");
                writer.WriteLine("Accept: text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
                writer.WriteLine("Accept-Language: nb,no;q=0.8,nn;q=0.6,en-us;q=0.4,en;q=0.2");
                writer.WriteLine("Accept-Encoding: gzip;q=0,deflate;q=0");
                writer.WriteLine("Accept-Charset: ISO-8859-1,utf-8;q=0.7,*;q=0.7");
                writer.WriteLine("Keep-Alive: 300");
                writer.WriteLine("Connection: keep-alive");
                writer.WriteLine(CONTENTLENGTH + contentLength);
                writer.WriteLine("Content-Type: multipart/form-data; boundary=" + BOUNDARY);
                // The blank line ends the headers. The flush is needed because the data goes to
                // the stream directly, and bytes still in the writer's buffer would land after it.
                writer.WriteLine("");
                writer.Flush();
                #endregion

                #region [ Uploading data. ]

                writer.Write(PREFIX);
                writer.Write(BOUNDARY);
                writer.WriteLine("");
                writer.Write("Content-Disposition: form-data; name=\"fmChunk\"; filename=\"" + _urlEncodedPathAndFilename + "\"");
                writer.WriteLine("");
                writer.WriteLine("");
                writer.Flush();

                var pos = 0;
                while (pos < data.Length)
                {
                    // Data is sent in 100 KiB blocks so that progress can be reported partway
                    // through a chunk.
                    var blocksize = Math.Min(data.Length - pos, 1024 * 100);
                    stream.Write(data, pos, blocksize);
                    pos += blocksize;

                    if (ShouldNotify())
                    {
                        stream.Flush();
                        NotifyFileProgress(chunk, pos);
                    }
                }

                stream.Flush();
                writer.Flush();
                // The writer buffer is empty after the raw writes, so the closing boundary follows
                // the data in order.
                writer.WriteLine("");
                writer.Write(PREFIX);
                writer.Write(BOUNDARY);
                writer.Write(PREFIX);
                writer.WriteLine("");
                writer.Flush();

                if (ShouldNotify())
                {
                    NotifyFileProgress(chunk, pos);
                }
                #endregion

                #region [ Getting respons. ]
                // The reply is read from the same connection, and GetHttpResponseRaw closes it.
                return GetHttpResponseRaw(stream);
                #endregion
            }
        }

        /// <summary>
        /// True once 150 ms have passed since the last report, or since the start if there has been
        /// none.
        /// </summary>
        private bool ShouldNotify()
        {
            lock (_pendingChunksLock)
                return (_lastNotification ?? _startTime).AddMilliseconds(150) < DateTime.Now;
        }

        /// <summary>
        /// Records the report time, stores this chunk's position for the speed estimate and raises
        /// the event. The reported byte count adds only this chunk's position to the confirmed
        /// total.
        /// </summary>
        private void NotifyFileProgress(FMFileChunk chunk, int chunkBytesUploaded)
        {
            lock (_pendingChunksLock)
                _lastNotification = DateTime.Now;
            if (NotifyProgress != null)
            {
                long averageBps;
                // Parallel chunks notify on several threads, so the running average is updated under the lock.
                lock (_pendingChunksLock)
                {
                    if (chunk != null)
                        chunk.uploaded = chunkBytesUploaded;

                    CalculateAverageSpeedBps();
                    averageBps = _averageBps ?? 0;
                }
                NotifyProgress.Invoke(_totalSuccessfullyUploadedBytes + chunkBytesUploaded, _fileToSend.File.Length, averageBps);
            }
        }

        private void CalculateAverageSpeedBps()
        { 
            // Cumulative rate: bytes uploaded so far, including partial chunks, divided by seconds
            // since the file started. It is 0 at zero elapsed time.
            var totalSeconds = DateTime.Now.Subtract(_startTime).TotalSeconds;
            var sizeUploaded = GetSizeUploaded();
            var bps = (long)(totalSeconds == 0 ? 0 : (sizeUploaded / totalSeconds));

            if (_averageBps == null)
            {
                _averageBps = bps;
                return;
            }

            // Example: a previous average of 1,000,000 B/s and a new sample of 2,000,000 give 0.7
            // × 2,000,000 + 0.3 × 1,000,000 = 1,700,000.
            _averageBps = (long)(SMOOTHING_FACTOR * (bps) + (1 - SMOOTHING_FACTOR) * (double)_averageBps);
        }

        private long GetSizeUploaded()
        {
            lock (_pendingChunksLock)
                return _totalSuccessfullyUploadedBytes + ((_pendingChunks != null && _pendingChunks.Any()) ? _pendingChunks.Sum(x => x.uploaded) : 0);
        }

        /// <summary>
        /// For https, TLS runs over a TCP client that may go through the proxy. For any other
        /// scheme, it is a plain connection straight to the URL's host and port.
        /// </summary>
        private Stream GetUploadStream()
        {
            if (_uploadUrl.Scheme == "https")
            {
				var client = CreateTcpClient();
                var sslStream = new SslStream(client.GetStream());
                try
                {
                    // Only TLS 1.2 is offered. The server certificate is checked against the host,
                    // with revocation checking on.
                    sslStream.AuthenticateAsClient(_uploadUrl.Host, null, SslProtocols.Tls12, true);
                }
                catch (Exception e)
                {
                    Console.WriteLine(@"Error authenticating SSL stream: {0}", e);
                    // The socket is closed before the failure is rethrown.
                    client.Close();
                    throw;
                }
                return sslStream;
            }
            return new TcpClient(_uploadUrl.Host, _uploadUrl.Port).GetStream();
        }

        /// <summary>
        /// Used only for https. Without a proxy it connects to port 443 of the upload host.
        /// </summary>
        private TcpClient CreateTcpClient()
        {
            var proxyStatus = ProxyHelper.GetProxyStatusFor(_uploadUrl);
            if (proxyStatus.IsEnabled) return ProxyHelper.CreateProxiedTcpClient(proxyStatus.Uri, _uploadUrl);
            return new TcpClient(_uploadUrl.Host, 443);
        }

        /// <summary>
        /// Reads header lines until a blank line that follows a Content-Length header, then reads
        /// that many characters of body. Example: "HTTP/1.1 200 OK", "Content-Length: 2", "" and
        /// then 2 characters. The stream is closed in every case, and errors while closing are
        /// ignored.
        /// </summary>
        private static string GetHttpResponseRaw(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                var result = new StringBuilder();
                var contentLength = -1L;
                var done = false;
                try
                {
                    string item;
                    while (!done && ((item = reader.ReadLine()) != null && stream.CanRead))
                    {
                        result.AppendLine(item);

                        if (item.Contains(CONTENTLENGTH))
                            contentLength = long.Parse(item.Substring(CONTENTLENGTH.Length));
                        // Without a Content-Length header, a blank line does not stop the loop, so
                        // reading continues until the connection ends.
                        if (string.IsNullOrEmpty(item) && contentLength != -1)
                            done = true;
                    }
                    if (contentLength >= 0)
                    {
                        var body = new char[contentLength];
                        reader.Read(body, 0, (int)contentLength);
                        result.Append(new string(body));
                    }

                }
                finally
                {
                    try
                    {
                        stream.Close();
                    }
                    catch
                    {
                    }
                }
                return result.ToString();
            }
        }
    }
}
