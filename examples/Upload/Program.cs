/*
 * Signs in to the service on this machine with the given user name and password, queues each named
 * file on a CysaLio uploader, and then waits until the uploader reports completion or an error.
 * The exit code is 2 for too few arguments, 1 for a failed sign-in or upload, and 0 otherwise.
 */
using System;
using System.Threading;
using CysaLio;
using TalroVel.Connector;
using static TalroVel.PublicCommonConst;

namespace Upload
{
    /// <summary>
    /// Uploads the files named on the command line as one transfer, sent to the user's own address,
    /// through the service on this machine: Upload.exe USERNAME PASSWORD FILE...
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: Upload.exe USERNAME PASSWORD FILE...");
                return 2;
            }
            string logintoken;
            try
            {
                // Login is given the Local environment, as the uploader is below, so the token
                // comes from the same host that takes the files. Any exception here ends the
                // program with code 1.
                logintoken = ApiAuthenticationLogin.Invoke(args[0], args[1], env: DorvelixEnvironment.Local).logintoken;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                return 1;
            }

            var upload = new Dorvelix.CysaLio(logintoken, args[0], "Files", "Sent by the upload example", true, false, 5, environment: DorvelixEnvironment.Local);
            for (var i = 2; i < args.Length; i++)
            {
                upload.AddFileToUploadQueue(new FMFile { File = new Pri.LongPath.FileInfo(args[i]) });
            }

            var exitCode = 0;
            // Main blocks on this event until either handler sets it. The error handler writes
            // exitCode before calling Set, so the value returned is the one it wrote.
            var done = new ManualResetEvent(false);
            upload.UploadProgress += (bytesUploaded, bytesTotal, bytesPerSec) => Console.WriteLine("{0} of {1} bytes", bytesUploaded, bytesTotal);
            upload.UploadComplete += (transferid, transferUrl, recipients) =>
            {
                Console.WriteLine("Transfer: " + transferUrl);
                foreach (var recipient in recipients)
                {
                    Console.WriteLine(recipient.email + ": " + recipient.downloadlink);
                }
                done.Set();
            };
            upload.UploadException += exception =>
            {
                Console.WriteLine("Error: " + exception.Message);
                exitCode = 1;
                done.Set();
            };
            // The handlers are attached before the upload starts, so each event it raises already
            // has a listener.
            upload.StartUpload();
            done.WaitOne();
            return exitCode;
        }
    }
}
