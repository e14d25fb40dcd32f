/*
 * Reads photo details from an image file through WPF's decoder and stores them as display text in
 * a cMetadataImage. ReadMetadata opens the file and decodes the first frame. It then tries each
 * field in its own try block, often first as plain query text and then, if that gave nothing, as a
 * rational number through the helpers above it. Most steps set isValid when they succeed, and
 * their failures are swallowed, so one bad field leaves the others intact. The collected strings
 * are copied into the result only at the end, and files ending in .jpg also get GPS text from
 * shell columns.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using OneCommander;

namespace MetadataReaders
{
    internal static class ImageMetadataReader
    {
        static string[] imageExtensions;

        static ImageMetadataReader()
        {
            // Entries are matched by exact string equality, so they must stay lower case and
            // without a dot to match what IsImageExtension is given.
            imageExtensions = new string[] { "bmp", "gif", "ico", "jpg", "jpeg", "png", "tif", "tiff", "wdp", "jxr" };
        }

        /// <summary>
        /// True for the extensions of the image formats WPF decodes, given as the file list gives
        /// them: lower case, without the dot.
        /// </summary>
        public static bool IsImageExtension(string extension)
        {
            // A null, dotted or upper-case extension such as "JPG" or ".jpg" finds no entry, so
            // IndexOf returns -1 and the result is false.
            if (Array.IndexOf(imageExtensions, extension) > -1)
                return true;

            return false;
        }

        /// <summary>
        /// Takes the whole query, "System.Photo." included. It returns null when the metadata does
        /// not contain the query, so callers can test for presence instead of catching.
        /// </summary>
        public static object GetPhotoQuery(BitmapMetadata metadata, string query)
        {
            if (metadata.ContainsQuery(query))
            {
                return metadata.GetQuery(query);
            }
            else
                return null;
        }

        /// <summary>
        /// Returns the value only when its runtime type is exactly T, with no numeric conversion. A
        /// boxed float asked for as double, or a missing query, both give default(T), which is 0
        /// for double.
        /// </summary>
        public static T GetQueryValue<T>(BitmapMetadata metadata, string query)
        {
            object value = GetPhotoQuery(metadata, query);
            if (value != null && value.GetType() == typeof(T))
                return (T)value;
            else
                return default(T);
        }

        /// <summary>
        /// Gives an empty string rather than null for a missing query, so callers can test the
        /// result with IsNullOrWhiteSpace.
        /// </summary>
        public static string GetQueryString(BitmapMetadata metadata, string query)
        {
            object value = GetPhotoQuery(metadata, query);
            if (value != null)
                return value.ToString();
            else
                return "";
        }

        /// <summary>
        /// Like GetPhotoQuery, this uses the query exactly as given.
        /// </summary>
        public static object GetQueryObject(BitmapMetadata metadata, string query)
        {
            if (metadata.ContainsQuery(query))
            {
                return metadata.GetQuery(query);
            }
            else
                return null;
        }

        public static double? GetUnsignedRationalAsDouble(this BitmapMetadata metadata, string query)
        {
            var value = GetUnsignedRational(metadata, query);
            if (value == null)
                return null; // Nullable<double>

            return ToDoubleFromRational(value.Value);
        }

        /// <summary>
        /// The packed value holds the numerator in the low 32 bits and the denominator in the high
        /// 32 bits, so (250UL &lt;&lt; 32) | 1 gives 1 / 250 = 0.004. A zero denominator yields
        /// Infinity, or NaN when the numerator is also zero, because this is floating-point
        /// division.
        /// </summary>
        public static double ToDoubleFromRational(ulong rational)
        {
            return ((double)(rational & 0x00000000FFFFFFFF)) / ((double)((rational & 0xFFFFFFFF00000000) >> 32));
        }

        public static ulong? GetUnsignedRational(this BitmapMetadata metadata, string query)
        {
            // Unboxing to ulong? succeeds only when the stored value is a boxed ulong or is
            // absent. Any other boxed type throws InvalidCastException.
            return (ulong?)metadata.GetRawQuery(query);
        }

        /// <summary>
        /// Returning null for an absent query lets the nullable casts in the rational readers turn
        /// absence into null instead of an exception.
        /// </summary>
        private static object GetRawQuery(this BitmapMetadata metadata, string query)
        {
            if (metadata.ContainsQuery(query) == false)
                return null;

            return metadata.GetQuery(query);
        }

        /// <summary>
        /// Example: a packed value whose high 32 bits are 2 and low 32 bits are 0xFFFFFFFF gives
        /// (int)0xFFFFFFFF = -1 over 2, so -0.5.
        /// </summary>
        public static double? GetSignedRationalAsDouble(this BitmapMetadata metadata, string query)
        {
            var value = GetSignedRational(metadata, query);
            if (value == null)
                return null; // Nullable<double>

            // Masks bit 63 out of the denominator before the shift. The numerator is the low 32
            // bits read as a signed int, so a negative exposure bias stays negative.
            return (double)(int)(value & 0x00000000FFFFFFFF) / (double)((value & 0x7FFFFFFF00000000) >> 32);
        }

        /// <summary>
        /// As with the unsigned reader, only a boxed long or an absent query unboxes. In
        /// ReadMetadata the resulting exception is caught by each step's empty catch.
        /// </summary>
        public static long? GetSignedRational(this BitmapMetadata metadata, string query)
        {
            return (long?)metadata.GetRawQuery(query);
        }

        /// <summary>
        /// File-access and decoding failures are caught below rather than thrown, and the result is
        /// then returned with its string properties still null and isValid false.
        /// </summary>
        public static cMetadataImage ReadMetadata(string path)
        {
            cMetadataImage result = new cMetadataImage();

            // These locals start empty and reach the result only at the fill step, so a field
            // whose step fails ends up as an empty string rather than null.
            string focalLength = "";
            string exposureBias = "";
            string shutter = "";
            string focalLengthInFilm = "";
            string iso = "";
            string dpi = "";
            string flash = "";
            string resolution = "";
            string apertureText = "";
            bool isValid = false;

            try
            {
                using (Stream stream = File.Open(path, FileMode.Open, FileAccess.Read))
                {
                    // BitmapCacheOption.None leaves decoding tied to the open stream, so every
                    // frame and metadata read is done inside this using block.
                    BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.None);

                    try
                    {
                        BitmapFrame frame = decoder.Frames[0];
                        // If the frame carries no metadata, this cast yields null, and most later
                        // query steps then throw into their own empty catch, leaving their fields
                        // empty.
                        BitmapMetadata metadata = (BitmapMetadata)frame.Metadata;

                        try
                        {
                            PixelFormat format = frame.Format;
                            // Three pixel formats get fixed labels, and any other format uses its
                            // ToString text in upper case.
                            if (format == PixelFormats.Cmyk32)
                                result.colorSpace = "CMYK";
                            else if (format == PixelFormats.Bgr24)
                                result.colorSpace = "RGB";
                            else if (format == PixelFormats.Bgr32)
                                result.colorSpace = "INDEXED";
                            else
                                result.colorSpace = format.ToString().ToUpper();

                            // Example: a 4000 by 3000 frame gives "4000 x 3000".
                            resolution = frame.PixelWidth + " x " + frame.PixelHeight;
                        }
                        catch (Exception e)
                        {
                            // A failure here is shown to the user in a message box, then reading
                            // continues with resolution left empty.
                            MessageBox.Show(e.ToString());
                        }

                        try
                        {
                            // Plain query text is tried first, and the rational fallback below
                            // runs only when this gave nothing.
                            iso = GetQueryString(metadata, "System.Photo.ISOSpeed").ToString();
                            if (!string.IsNullOrWhiteSpace(iso))
                            {
                                iso = "ISO " + iso;
                                isValid = true;
                            }
                        }
                        catch { }

                        if (string.IsNullOrWhiteSpace(iso))
                        {
                            try
                            {
                                // Nullable<double>.ToString returns an empty string when the query
                                // is absent, so the emptiness check skips it. A stored value that
                                // is not a boxed long throws and is caught.
                                string tmpStr = GetSignedRationalAsDouble(metadata, "System.Photo.ISOSpeed").ToString();
                                if (!string.IsNullOrWhiteSpace(tmpStr))
                                {
                                    iso = "ISO " + tmpStr;
                                    isValid = true;
                                }
                            }
                            catch { }
                        }

                        try
                        {
                            // A missing or non-double value reads as 0 and leaves the text empty.
                            // Values under 1 print as a fraction (0.5 gives "1/2"), and others
                            // keep one or two decimals (2.8 gives "2.8", 4 gives "4.0").
                            double apertureValue = GetQueryValue<double>(metadata, "System.Photo.Aperture");
                            if (apertureValue == 0)
                                apertureText = "";
                            else if (apertureValue < 1.0)
                                apertureText = string.Format("1/{0}", 1.0 / apertureValue);
                            else
                                apertureText = string.Format("{0:0.0#}", apertureValue);
                            // This step sets isValid even when the text is empty.
                            isValid = true;
                        }
                        catch { }

                        if (string.IsNullOrWhiteSpace(shutter))
                        {
                            try
                            {
                                var tmpVal = GetQueryObject(metadata, "System.Photo.ExposureTime");
                                if (tmpVal != null)
                                {
                                    // The unboxing cast requires a boxed ulong, and the time is
                                    // then inverted for display. An exposure of 0.004 s gives
                                    // 1/0.004 = 250, shown as "1/250", and 0.3 s gives 3.33,
                                    // rounded to "1/3".
                                    double myExp = ToDoubleFromRational((ulong)tmpVal);
                                    string myStr = "1/" + (1 / myExp).ToString("###0");
                                    if (!string.IsNullOrWhiteSpace(myStr))
                                    {
                                        shutter = myStr;
                                    }

                                    isValid = true;
                                }
                            }
                            catch { }
                        }

                        try
                        {
                            // isValid is set whenever this step runs without throwing, even when
                            // the query is absent and the text stays empty.
                            exposureBias = GetQueryString(metadata, "System.Photo.ExposureBias").ToString();
                            if (!string.IsNullOrWhiteSpace(exposureBias))
                            {
                                exposureBias = "Exp. Comp. " + exposureBias;
                            }
                            isValid = true;
                        }
                        catch
                        {
                        }


                        if (string.IsNullOrWhiteSpace(exposureBias))
                        {
                            try
                            {
                                // This runs only when the plain text was empty, and the presence
                                // check means isValid is set only when the query exists. The text
                                // here carries no "Exp. Comp." prefix, unlike the plain-text path.
                                var tmpVal2 = GetQueryObject(metadata, "System.Photo.ExposureBias");
                                if (tmpVal2 != null)
                                {
                                    var tmpStr2 = GetSignedRationalAsDouble(metadata, "System.Photo.ExposureBias").ToString();
                                    if (!string.IsNullOrWhiteSpace(tmpStr2))
                                    {
                                        exposureBias = tmpStr2;
                                    }
                                    isValid = true;
                                }
                            }
                            catch { }
                        }

                        try
                        {
                            focalLength = GetQueryString(metadata, "System.Photo.FocalLength").ToString();
                            if (!string.IsNullOrWhiteSpace(focalLength))
                            {
                                focalLength += " mm equivalent";
                                isValid = true;
                            }
                        }
                        catch { }

                        // This works like the ISO fallback: an absent query gives empty text
                        // through Nullable<double>.ToString, so focalLength stays empty.
                        if (string.IsNullOrWhiteSpace(focalLength))
                        {
                            try
                            {
                                var tmpStr = GetSignedRationalAsDouble(metadata, "System.Photo.FocalLength").ToString();
                                if (!string.IsNullOrWhiteSpace(tmpStr))
                                {
                                    focalLength = tmpStr + " mm equivalent";
                                    isValid = true;
                                }
                            }
                            catch { }
                        }

                        try
                        {
                            var tmpVal5 = GetQueryString(metadata, "System.Photo.FocalLengthInFilm");
                            Double myVal = 0;
                            // A failed parse leaves myVal at 0, which the test below treats as
                            // absent. The "0 mm" format rounds to whole millimetres, so 35.4 gives
                            // "35 mm".
                            Double.TryParse(tmpVal5, out myVal);

                            if (myVal != 0)
                            {
                                focalLengthInFilm = myVal.ToString("0 mm");
                                isValid = true;
                            }
                        }
                        catch { }

                        if (string.IsNullOrWhiteSpace(focalLengthInFilm))
                        {
                            try
                            {
                                // The double is turned into text and parsed back, and a zero or
                                // missing value leaves the field empty.
                                var tmpVal7 = GetSignedRationalAsDouble(metadata, "System.Photo.FocalLengthInFilm").ToString();
                                if (!string.IsNullOrWhiteSpace(tmpVal7))
                                {
                                    Double myVal = 0;
                                    Double.TryParse(tmpVal7, out myVal);

                                    if (myVal != 0)
                                    {
                                        focalLengthInFilm = myVal.ToString("0 mm");
                                        isValid = true;
                                    }
                                }
                            }
                            catch { }
                        }

                        try
                        {
                            // Only DpiY is used, formatted without decimals, so 72 becomes "72
                            // dpi". Flash is the query text as it is, empty when absent, and dpi
                            // is assigned before the flash query, so it survives a failure there.
                            dpi = frame.DpiY.ToString("###0") + " dpi";
                            flash = GetQueryString(metadata, "System.Photo.Flash");
                            isValid = true;
                        }
                        catch { }

                        try
                        {
                            // DateTime.Parse throws on a null or unparseable DateTaken, which
                            // leaves DateTaken at its default value.
                            result.DateTaken = DateTime.Parse(metadata.DateTaken);
                        }
                        catch { };
                    }
                    catch (Exception)
                    {
                        //ignore
                    }

                }

                // get GPS Info from extended properties
                try
                {
                    // This runs after the image stream is closed. Only the lower-cased extension
                    // ".jpg" qualifies, so ".jpeg" files get no GPS info.
                    if (Path.GetExtension(path).ToLower() == ".jpg")
                    {
                        using (Jam.Shell.ShellBrowser sh = new Jam.Shell.ShellBrowser(path))
                        {
                            cGPSInfo gps = new cGPSInfo();
                            gps.Latitude = sh.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("{3752A656-0D00-4DA3-936A-50E94CD44C5B}"), 100), false);
                            // Longitude and altitude are read only when latitude text is present,
                            // and otherwise GPSInfo stays null.
                            if (!string.IsNullOrWhiteSpace(gps.Latitude))
                            {
                                gps.Longitude = sh.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("{e97fc172-302f-4c0c-ba32-ef651adb250d}"), 100), false);
                                gps.Altitude = sh.GetColumnText(new Jam.Shell.SHCOLUMNID(new Guid("{490e2eaf-1106-41fc-80ca-0316886e2070}"), 100), false);
                                result.GPSInfo = gps;
                            }
                        }
                    }
                }
                catch { };

                // fill the structure
                result.FocalLength = focalLength;
                result.Aperture = apertureText;
                result.Shutter = shutter;
                result.ExpComp = exposureBias;
                result.ISO = iso;
                result.DPI = dpi;
                result.isValid = isValid;
                result.flash = flash;
                result.resolution = resolution;

                return result;
            }
            catch
            {

            }

            // This is reached when opening or decoding the file threw, with the string properties
            // still null and isValid false.
            return result;
        }
    }
}
