/*
 * Holds byte totals and file counts for a directory operation, each as an overall total against
 * how many have been copied. All four start at zero and are plain setters, so callers do any
 * accumulating themselves.
 */
using Alphaleonis.Win32.Filesystem;

namespace OneCommander
{
    public class cDirrectoryOperationInfo
    {
        long _sizeTotal = 0;
        long _sizeCopied = 0;
        long _filesTotal = 0;
        long _filesCopied = 0;

        public long SizeTotal
        {
            get { return _sizeTotal; }
            set { _sizeTotal = value; }
        }

        public long SizeCopied
        {
            get { return _sizeCopied; }
            set { _sizeCopied = value; }
        }

        public long FilesTotal
        {
            get { return _filesTotal; }
            set { _filesTotal = value; }
        }

        public long FilesCopied
        {
            get { return _filesCopied; }
            set { _filesCopied = value; }
        }
    }
}
