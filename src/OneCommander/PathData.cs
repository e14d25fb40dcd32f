using System.Runtime.CompilerServices;

namespace OneCommander
{
    #region PathData
    /// <summary>
    /// Holds a single stored path for a list row.
    /// </summary>
    public class PathData
    {
        string _FullPath;
        public string FullPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _FullPath; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _FullPath = value; }
        }

        /// <summary>
        /// The path is stored as given, without a check or normalization.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PathData(string fullPath)
        {
            this.FullPath = fullPath;
        }
    }
    #endregion

}
