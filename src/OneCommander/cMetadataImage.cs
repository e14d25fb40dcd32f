/*
 * Plain data holders that ReadMetadata fills: cMetadataImage carries the display strings for one
 * image, and cGPSInfo carries its GPS text. Each property just reads and writes its backing field
 * with no checks, so every value is whatever the reader stored.
 */
using System;

namespace OneCommander
{
    public class cGPSInfo
    {
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Altitude { get; set; }

        public cGPSInfo()
        {
        }
    }

    public class cMetadataImage
    {
        private string FocalLengthVal;
        private string ApertureVal;
        private string ShutterVal;
        private string ExpCompVal;
        private string ISOVal;
        private string DPIVal;
        private string flashVal;
        private string resolutionVal;
        private string colorSpaceVal;
        private bool isValidVal;
        private cGPSInfo GPSInfoVal;
        private DateTime DateTakenVal;

        public string FocalLength { get { return FocalLengthVal; } set { FocalLengthVal = value; } }
        public string Aperture { get { return ApertureVal; } set { ApertureVal = value; } }
        public string Shutter { get { return ShutterVal; } set { ShutterVal = value; } }
        public string ExpComp { get { return ExpCompVal; } set { ExpCompVal = value; } }
        public string ISO { get { return ISOVal; } set { ISOVal = value; } }
        public string DPI { get { return DPIVal; } set { DPIVal = value; } }
        /// <summary>
        /// ReadMetadata sets this true once one of several steps succeeds, so it can be true while
        /// some text properties are empty.
        /// </summary>
        public bool isValid { get { return isValidVal; } set { isValidVal = value; } }
        public string flash { get { return flashVal; } set { flashVal = value; } }
        public string resolution { get { return resolutionVal; } set { resolutionVal = value; } }
        public string colorSpace { get { return colorSpaceVal; } set { colorSpaceVal = value; } }
        /// <summary>
        /// This stays null unless the file ends in .jpg and its latitude text is non-empty.
        /// </summary>
        public cGPSInfo GPSInfo { get { return GPSInfoVal; } set { GPSInfoVal = value; } }
        /// <summary>
        /// This keeps default(DateTime) when the stored date is missing or does not parse.
        /// </summary>
        public DateTime DateTaken { get { return DateTakenVal; } set { DateTakenVal = value; } }

        public cMetadataImage()
        {
        }
    }
}
