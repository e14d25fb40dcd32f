/*
 * Holds a snapshot of a transfer's progress as plain get/set properties with no logic of its own:
 * item counts, an error count, overall and per-item percentages, a rate, byte totals, an estimated
 * time and the entry being handled. The code that computes the figures fills one object, and a
 * reader takes them all together.
 */
using Alphaleonis.Win32.Filesystem;

namespace OneCommander
{
    public class CopyProgressReport
    {
        int _total;
        int _current;
        int _errors;
        double _percent;
        int _percentSingle;
        double _transferRate;
        long _sizeTotal;
        long _sizeTransfered;
        long _eta;
        cListEntry _currentItem;

        public int Total
        {
            get { return _total; }
            set { _total = value; }
        }

        public int Current
        {
            get { return _current; }
            set { _current = value; }
        }

        public int Errors
        {
            get { return _errors; }
            set { _errors = value; }
        }

        /// <summary>
        /// PercentTotal is a double while PercentSingle is an int. Each property only stores what
        /// it is given, so nothing here clamps a value to 0–100.
        /// </summary>
        public double PercentTotal
        {
            get { return _percent; }
            set { _percent = value; }
        }

        public int PercentSingle
        {
            get { return _percentSingle; }
            set { _percentSingle = value; }
        }

        public double TransferRate
        {
            get { return _transferRate; }
            set { _transferRate = value; }
        }

        public long SizeTotal
        {
            get { return _sizeTotal; }
            set { _sizeTotal = value; }
        }

        public long SizeTransfered
        {
            get { return _sizeTransfered; }
            set { _sizeTransfered = value; }
        }

        public long ETA
        {
            get { return _eta; }
            set { _eta = value; }
        }

        public cListEntry CurrentItem
        {
            get { return _currentItem; }
            set { _currentItem = value; }
        }
    }
}
