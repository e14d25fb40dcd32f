/*
 * Holds the options for one batch run over files as plain public fields. The options cover
 * sequential numbering for renames; image resizing, DPI, rotation, color profile, quality and
 * watermark; and a replacement for invalid characters. Most features pair a bool switch with their
 * values, and nothing here checks that the values agree with the switch.
 */
using Alphaleonis.Win32.Filesystem;
using ImageMagick;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace OneCommander
{
    public class ProcessSettings
    {
        public Tuple<string, string> Operation;

        //Rename files
        public bool bSequentialNumberFiles;
        public Int32 SequentialNumberFilesStart;

        //Image processing
        public bool bResize;
        public int Width;
        public int Height;
        public PixelInterpolateMethod pixelInterpolateMethod;
        public FilterType filterType;
        public ResizeModeEnum ResizeMode;
        public bool ResizeLargerOnly;
        public bool bChangeDPI;
        public double DPIX;
        public double DPIY;
        public RotateModeEnum Rotate;
        public bool bChangeColorProfile;
        public ColorProfile ImageColorProfile;
        public bool bChangeImageQuality;
        public int ImageQuality;
        public bool bAddWatermark;
        public string WatermarkText;
        public Gravity WatermarkGravity;

        //Others
        public string ReplacementForInvalid;
        public bool CMDRedirect;


        public ProcessSettings()
        {
            // Operation starts as a pair of empty strings rather than null, so Item1 and Item2 can
            // be read before any operation is chosen.
            Operation = new Tuple<string, string>("", "");
        }
    }

    public enum ResizeModeEnum { FitWithin, MinimumSize, FixedWidth, FixedHeight }

    /// <summary>
    /// Each value is the clockwise turn in degrees that is handed to Rotate.
    /// </summary>
    public enum RotateModeEnum { R0 = 0, RLeft = -90, RRight = 90, R180 = 180 }
}
