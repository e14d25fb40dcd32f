namespace OneCommander
{
    /// <summary>
    /// A folder entry of the drive list: a pinned folder, a special folder, the computer entry or
    /// a tab dragged onto the list.
    /// </summary>
    public class SpecialDrive
    {
        public string FolderName { get; set; }

        public string FolderPath { get; set; }

        /// <summary>
        /// The kind of entry, which picks its look, e.g. "meta" for special folders, "comp" for
        /// the computer entry.
        /// </summary>
        public string DriveType { get; set; }

        /// <summary>
        /// Permanent entries are neither saved, dragged nor removed.
        /// </summary>
        public bool IsPermanent { get; set; }

        /// <summary>
        /// Tab entries are not saved with the pinned folders.
        /// </summary>
        public bool IsTab { get; set; }
    }
}
