namespace OneCommander
{
    /// <summary>
    /// A button entry of the drive list rather than a place, e.g. the one that shows the hint for
    /// adding a folder ("ShowHint").
    /// </summary>
    public class DriveButton
    {
        public string ButtonType { get; set; }

        /// <summary>
        /// The kind of entry, which picks its look, as for the drives and folders beside it.
        /// </summary>
        public string DriveType { get; set; }
    }
}
