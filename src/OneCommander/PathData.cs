/*
 * Holds one full path string in a settable property, filled in through the constructor.
 */
namespace OneCommander
{
    #region PathData
    public class PathData
    {
        string _FullPath;
        public string FullPath
        {
            get { return _FullPath; }
            set { _FullPath = value; }
        }

        public PathData(string fullPath)
        {
            this.FullPath = fullPath;
        }
    }
    #endregion

}
