/*
 * Plain data holder: six string properties named after camera and image metadata, plus a bool
 * isValid flag.
 */
namespace OneCommander {
    public class cMetadataInfo {
        public string Model { get; set; }
        public string Aperture { get; set; }
        public string Shutter { get; set; }
        public string ExpComp { get; set; }
        public string Iso { get; set; }
        public string DPI { get; set; }
        public bool isValid { get; set; }
    }
}
