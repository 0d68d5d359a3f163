// Replacement for the Pri.LongPath package, which the package registry here does not serve.
// It holds only the members that FMFile and CysaLioEngine call, and hands each on to System.IO.FileInfo.
using System.IO;

namespace Pri.LongPath
{
    public class FileInfo
    {
        private readonly System.IO.FileInfo _info;

        public FileInfo(string fileName)
        {
            _info = new System.IO.FileInfo(fileName);
        }

        public string Name
        {
            get { return _info.Name; }
        }

        public long Length
        {
            get { return _info.Length; }
        }

        public FileStream Open(FileMode mode, FileAccess access, FileShare share)
        {
            return _info.Open(mode, access, share);
        }
    }
}
