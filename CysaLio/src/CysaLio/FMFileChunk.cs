/*
 * Tracks one in-flight chunk: its index (parallel path only) and the bytes sent so far.
 */
namespace CysaLio
{
    public class FMFileChunk
    {
        public long? number;
        public long uploaded;
    }
}
