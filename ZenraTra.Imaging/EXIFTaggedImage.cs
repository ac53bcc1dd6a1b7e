using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
//
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Reflection;
//

namespace ZenraTra.Imaging
{
    public class EXIFTaggedImage: IEnumerable, ICloneable, IDisposable
    {
        private static string sSoftwareFormat = "EXIFTaggedImage Version {0}; Copyright Alex Sample";
        private static string GetAssemblyVersion()
        {
            AssemblyName assname = Assembly.GetAssembly(typeof(EXIFTaggedImage)).GetName();
            string sVer = string.Format("{0}.{1}.{2}.{3}", 
                assname.Version.Major,
                assname.Version.Minor,
                assname.Version.Build,
                assname.Version.Revision);
            return sVer;
        }

        /// <summary>
        /// Replaced in the static constructor by sSoftwareFormat filled with the assembly version.
        /// Only a later set of SoftwareTagString overrides that.
        /// </summary>
        private static string sSoftware = "EXIFTaggedImage Version 1.0; Copyright Alex Sample";

        #region load dummy image file from embedded resources
        //
        // load a dummy image file from embedded resources
        //
        private static readonly string sDummyImageName = "dummy.jpg";
        private static Image imgDummy = null;
        /// <summary>
        /// Runs once before first use of the type. If the resource cannot be loaded, the exception
        /// surfaces as a TypeInitializationException, and every later use of the class fails the
        /// same way.
        /// </summary>
        static EXIFTaggedImage()
        {
            // load dummy image from embedded resources, so we can
            // extend its property items

            Assembly a = Assembly.GetExecutingAssembly();
            // CreatePropertyItem depends on this image, so loading it is a precondition for the
            // whole class.
            imgDummy = LoadImageFromAssembly(a, sDummyImageName);
            if (imgDummy == null)
            {
                throw new EXIFTagException(
                    "unable to extract temporary image from assembly resources");
            }

            // always capture software version and copyright in static member
            string sVer = GetAssemblyVersion();
            // if you want to customize this, set the
            // static property "SoftwareTagString" explicitly
            sSoftware = string.Format(sSoftwareFormat, sVer);
        }
        public static Image LoadImageFromAssembly(
            Assembly assembly, string sImageName)
        {
            // The resource name is the assembly's simple name, a dot, then the file name: an
            // assembly named Foo looks up Foo.dummy.jpg.
            string sSpace = assembly.FullName.Split(',')[0];
            string sPath = string.Format("{0}.{1}", sSpace, sImageName);
            Stream s = assembly.GetManifestResourceStream(sPath);
            // Mono's GDI+ reads the tags of a JPEG from a file alone, never from a stream, so the
            // image is loaded through a temporary file, which it holds.
            string sTemp = Path.GetTempFileName();
            using (FileStream fs = File.Create(sTemp))
            {
                s.CopyTo(fs);
            }
            return Image.FromFile(sTemp);
        }
        #endregion //load dummy image file from embedded resources

        private static Size szThumbNailSizeDefault = new Size(100, 100);

        #region static accessors
        private static bool bAddSoftwareTag = true;
        public static bool AddSoftwareTag
        {
            get { return bAddSoftwareTag; }
            set { bAddSoftwareTag = value; }
        }
        public static string SoftwareTagString
        {
            get { return sSoftware; }
            set { sSoftware = value; }
        }

        private static bool bRescaleThumbnails = false;
        public static bool RescaleThumbnails 
        { 
            get { return bRescaleThumbnails; }
            set { bRescaleThumbnails = value; }
        }
        #endregion // static accessors

        // conversion utilities

        public static string DateStringFromDateTime(DateTime dt)
        {
            // Produces the EXIF date-time layout: four-digit year, two-digit month and day joined
            // by colons, a space, then two-digit hour, minute and second. That makes 19 characters
            // for years 1 to 9999.
            string sValue = string.Format("{0:0000}:{1:00}:{2:00} {3:00}:{4:00}:{5:00}",
                dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
            return sValue;
        }
        //
        // file utilities
        //
        private static bool FileAvailable(string sfn)
        {
            // True only when the file opens for read and write with no sharing, so nothing else
            // holds it. Any failure reads as unavailable.
            bool bAvailable = false;
            try
            {
                FileStream fs = TryOpen(sfn, 
                            FileMode.Open, 
                            FileAccess.ReadWrite, 
                            FileShare.None);
                if (bAvailable = (fs != null))
                {
                    // file not opened and is available
                    fs.Close();
                    fs.Dispose();
                }
            }
            catch (System.Exception )
            {
            }
            return bAvailable;
        }
        private static FileStream TryOpen(
                        string sfn, 
                        FileMode fmode, 
                        FileAccess facc,
                        FileShare fshr)
        {
            // Returns null instead of throwing, so callers must test the result.
            FileStream fs = null;
            try
            {
                fs = new FileStream(sfn, fmode, facc, fshr);
            }
            catch
            {
                fs = null;
            }
            return fs;
        }
        private static string GetTempFileName(string sPath, string sExt)
        {
            string sTemp = null;
            FileStream fs = GetTempFileStream(sPath, sExt, out sTemp); 
            // Closing leaves an empty file on disk, so File.Exists keeps later GetTempFileStream
            // calls off this name.
            if (fs != null)
            {
                fs.Close();
                fs.Dispose();
            }
            else
            {
                sTemp = null;
            }
            return sTemp;
        }
        private static FileStream GetTempFileStream(string sPath, string sExt, out string sPathName)
        {
            // open a temp file with the given path, returning
            // the complete pathname in the output sPathName
            FileStream fsTemp = null;
            sPathName = null;
            if (sPath == null)
                sPath = ImageUtilities.GetTempPath();
            if (sExt == null)
                sExt = ".jpg";
            // Names run from tmp_000 to tmp_099 with the given extension. If all are taken or
            // cannot be opened, the result is null and sPathName stays null.
            for (int i = 0; i < 100; i++)
            {
                string sSeq = string.Format("tmp_{0:000}{1}", i, sExt);
                sSeq = Path.Combine(sPath, sSeq);
                if (!File.Exists(sSeq))
                {
                    // nonexisting file-->does not lock out others
                    fsTemp = TryOpen(sSeq, 
                        FileMode.OpenOrCreate, 
                        FileAccess.ReadWrite,
                        FileShare.None);
                    // The stream is kept open with FileShare.None, so the name stays reserved
                    // until the caller closes it.
                    if (fsTemp != null)
                    {
                        // success--have temp file stream (r/w lock)
                        sPathName = sSeq;
                        break;
                    }
                }
            }
            return fsTemp;
        }
        public static PropertyItem CreatePropertyItem(EXIFTagStringBase tg)
        {
            Byte[] rgbValue = tg.Encoder.GetBytes(tg.Value);
            Byte[] abValue;
            if (tg.Descriptor.Subtype == EXIFPropertySubType.Normal)
            {
                // Normal string tags get a trailing zero byte, as EXIF ASCII values are
                // NUL-terminated, and Len then counts it: a three-byte encoding becomes four
                // bytes.
                abValue = new Byte[rgbValue.Length + 1];
                Array.Copy(rgbValue, abValue, rgbValue.Length);
                abValue[rgbValue.Length] = 0;
                rgbValue = abValue;
            }
            return CreatePropertyItem(
                tg.Type, 
                tg.Descriptor.Code, 
                rgbValue);
        }
        // wraps imgDummy.PropertyItems[0]--a hack
        //
        public static PropertyItem CreatePropertyItem(
            EXIFPropertyTypes eType, 
            KnownEXIFIDCodes kID, 
            Byte[] value)
        {
            return CreatePropertyItem((int)eType, (int)kID, value);
        }
        //
        // wraps imgDummy.PropertyItems[0]--a hack
        //
        public static PropertyItem CreatePropertyItem(int type, int tag, Byte[] value)
        {
            //
            // create a PropertyItem from scratch
            //
            PropertyItem pi = imgDummy.PropertyItems[0];
            //
            pi.Type = (Int16)type;
            // pi is an item borrowed from the embedded dummy image, since PropertyItem offers no
            // public constructor. Every field is overwritten here, so nothing of the dummy's own
            // tag survives. The dummy must carry at least one property item, or index 0 throws.
            pi.Len = value.Length;
            pi.Id = tag;
            // Value gets its own array, so later changes to the caller's array do not reach the
            // item.
            pi.Value = new Byte[value.Length];
            value.CopyTo(pi.Value, 0);
            return pi;
        }

        protected static T Downcast<T>(EXIFTagBase tbase) where T : EXIFTagBase
        {
            return EXIFTagBase.Downcast<T>(tbase);
        }
        //
        // instance members
        //
        private string sImageFileName = "";
        /// <summary>
        /// Stays -1 by -1 until an image has been captured.
        /// </summary>
        private Size size = new Size(-1,-1);

        private EXIFTagTable tgtblItems = new EXIFTagTable();
        private Size szThumbNail = szThumbNailSizeDefault;

        private EXIFTaggedImage()
        {
        }
        public EXIFTaggedImage(string file)
        {
            sImageFileName = file;
            ReloadFromImage(false);
        }
        public EXIFTaggedImage(Image img, bool bThumbnail = false, string sPathHint = null)
        {
            sImageFileName = sPathHint;
            LoadFromImage(img, bThumbnail);
        }
        // if this constructor is called, you have to dispose
        // of img when you get it back; This usage is deprecated
        // but allows file info to be obtained without a second
        // load on the image
        public EXIFTaggedImage(string file, out Image img)
        {
            sImageFileName = file;
            img = ReloadImage(false);
        }
        public EXIFTaggedImage(string file, Size szThumbNail)
        {
            this.szThumbNail = szThumbNail;
            sImageFileName = file;
            ReloadFromImage(true);
        }
        // if this constructor is called, you have to dispose
        // of img when you get it back; This usage is deprecated
        // but allows file info to be obtained without a second
        // load on the image		
        public EXIFTaggedImage(string file, Size szThumbNail, out Image img)
        {
            sImageFileName = file;
            this.szThumbNail = szThumbNail;
            img = ReloadImage(true);
        }
        public static Image CreateAndLoad(
            string file, out EXIFTaggedImage tgimg)
        {
            tgimg = new EXIFTaggedImage();
            tgimg.sImageFileName = file;
            return tgimg.ReloadImage(false);
        }
        //
        // accessors
        //
        public EXIFTagTable TagTable { get { return tgtblItems; } }
        public Bitmap ThumbNail 
        { 
            get 
            {
                // Built lazily from sImageFileName, so it needs a path to an existing file;
                // otherwise the load throws EXIFTagException.
                if (bmpThumbNail == null) CreateThumbnail();
                return bmpThumbNail; 
            } 
        }
        public string FileName { get { return sImageFileName; } }

        public EXIFTagBase this[KnownEXIFIDCodes code]
        {
            get
            {
                return ItemForEXIFCode(code);
            }
            set
            {
                EXIFTagBase tg = value;
                // The key must match the tag's own code, since Add files the tag under tg.Code.
                if (tg.Code != code)
                {
                    throw new EXIFTagException(
                        "EXIFTaggedImage: invalid property addition attempted: {0} != {1}", 
                        tg.Code, code);
                }
                Add(tg);
            }
        }
        //
        // property retrieval
        //
        public EXIFTagBase ItemForEXIFCode(KnownEXIFIDCodes code)
        {
            if (!TagTable.ContainsKey(code))
            {
                return null;
            }
            EXIFTagBase tg = TagTable[code];
            // Tags marked Deleted stay in the table until UpdateAllProperties runs, but are
            // reported here as absent.
            if (tg == null || tg.Deleted)
            {
                return null;
            }
            return tg;
        }

        private void CaptureProperties(Image img)
        {
            // capture extra image info
            //
            pixelFormat = img.PixelFormat;
            size = img.Size;

            // transfer each successfully acquired Property item in img
            // to the local Property Item Table
            //
            int[] rgpId = img.PropertyIdList;
            PropertyItem pi;
            EXIFTagBase ta, tam;
            string sName;
            //
            foreach (int ipi in rgpId)
            {
                // Each item is handled on its own, so one unreadable tag is logged and the rest
                // still load.
                try
                {
                    pi = img.GetPropertyItem(ipi);
                    // Items with no value bytes are skipped.
                    if (pi.Value != null && pi.Value.Length > 0)
                    {
                        ta = EXIFTagBase.Create(pi);
                        tam = Add(ta);
                        // if tgtblItem values populated from
                        // a valid image load, the above Add() causes their
                        // Dirty fields to initialize as TRUE;  this is bad, 
                        // so we clear it now, since we are loading from file
                        tam.Dirty = false;
                    }
                }
                catch (Exception ex)
                {
                    sName = ExifTypeDescriptor.CodeName((KnownEXIFIDCodes)ipi);
                    EXIFMonitor.Message("EXIFTaggedImage.CaptureProperties {0}: Exception '{1}' in '{2}'",
                        sName, ex.Message, sImageFileName);
                }
            }
        }
        //
        // properties
        //
        public string FlashMode
        {
            get
            {
                string sMode = "";
                EXIFTagNumeric tgEn = Downcast<EXIFTagNumeric>(this[KnownEXIFIDCodes.Flash]);
                if (tgEn != null)
                {
                    try
                    {
                        switch (tgEn.Value)
                        {
                            // Only these four codes get a text; any other value leaves the result
                            // empty.
                            case 0:
                                sMode = "No Flash";
                                break;
                            case 1:
                                sMode = "Flash";
                                break;
                            case 5:
                                sMode = "Flash Fired, No Strobe Return";
                                break;
                            case 7:
                                sMode = "Flash With Strobe Return";
                                break;
                        }
                    }
                    catch { }
                }
                return sMode;
            }
        }
        public string FocalLength
        {
            get
            {
                string sFL = "";
                EXIFTagRational tgEn = Downcast<EXIFTagRational>(this[KnownEXIFIDCodes.FocalLength]);
                if (tgEn != null)
                {
                    try
                    {
                        EXIFRational rat = tgEn.Value;
                        // Division is done in double, so a zero denominator does not throw. 350/10
                        // gives 35 mm, and N0 rounds to whole millimetres.
                        double dFL = (1.0 * rat.Numerator) / rat.Denominator;
                        sFL = string.Format("{0:N0} mm", dFL);
                    }
                    catch { }
                }
                return sFL;
            }
        }
        public string ExposureTime
        {
            get
            {
                string sET = "";
                EXIFTagRational tgEn = Downcast<EXIFTagRational>(this[KnownEXIFIDCodes.ExposureTime]);
                if (tgEn != null)
                {
                    try
                    {
                        EXIFRational rat = tgEn.Value;
                        // Shown unreduced, exactly as stored: 10/1250 gives 10/1250 s.
                        sET = string.Format("{0}/{1} s", rat.Numerator, rat.Denominator);
                    }
                    catch { }
                }
                return sET;
            }
        }
        public string Aperture
        {
            get
            {
                string sAptr = "";
                EXIFTagRational tgEn = Downcast<EXIFTagRational>(this[KnownEXIFIDCodes.ApertureValue]);
                if (tgEn != null)
                {
                    try
                    {
                        EXIFRational rat = tgEn.Value;
                        double fdrat = rat.Numerator * 1.0 / rat.Denominator;
                        // The tag holds an APEX aperture value Av, and the f-number is sqrt(2)
                        // raised to Av: 5/1 gives 5.657, shown as 5.7.
                        double dv = Math.Pow(Math.Sqrt(2.0), fdrat);
                        sAptr = string.Format("{0:F1}", dv);
                    }
                    catch { }
                }
                return sAptr;
            }
        }
        public string Model
        {
            get
            {
                return parseEXIFString(KnownEXIFIDCodes.Model);
            }
        }
        public string Manufacturer
        {
            get
            {
                return parseEXIFString(KnownEXIFIDCodes.Manufacturer);
            }
        }
        public string SoftwareVersion
        {
            get
            {
                return parseEXIFString(KnownEXIFIDCodes.Software);
            }
        }
        public string HorizontalResolution
        {
            get
            {
                return parseResolution(KnownEXIFIDCodes.XResolution);
            }
        }
        public string VerticalResolution
        {
            get
            {
                return parseResolution(KnownEXIFIDCodes.YResolution);
            }
        }
        public string DatePictureTaken
        {
            get
            {
                return parseEXIFDateTime(KnownEXIFIDCodes.DateTimeOriginal);
            }
        }
        public DateTime GetPictureDateTime()
        {
            return GetPictureDateTime(KnownEXIFIDCodes.DateTimeOriginal);
        }
        public DateTime GetPictureDateTime(KnownEXIFIDCodes dateItem)
        {
            EXIFTagDateTime tgEn = Downcast<EXIFTagDateTime>(this[dateItem]);
            // A missing tag yields EXIFTagBase.DateVoid rather than an exception.
            if (tgEn == null)
            {
                return (EXIFTagBase.DateVoid);
            }
            else
            {
                return tgEn.Value;
            }
        }
        private string parseEXIFDateTime(KnownEXIFIDCodes dateItem)
        {
            EXIFTagDateTime tgEn = Downcast<EXIFTagDateTime>(this[dateItem]);
            string sFmttdDateTime = "";
            if (tgEn != null)
            {
                try
                {
                    DateTime dt = tgEn.Value;
                    // Uses the short date and long time patterns of the current culture.
                    sFmttdDateTime = string.Format("{0:d} {1:T}", dt, dt);
                }
                catch { }
            }
            return sFmttdDateTime;
        }
        private string parseEXIFString(KnownEXIFIDCodes stringItem)
        {
            EXIFTagString tgEn = Downcast<EXIFTagString>(this[stringItem]);
            string sString = "";
            if (tgEn != null)
            {
                try
                {
                    sString = tgEn.Value;
                }
                catch { }
            }
            return sString;
        }
        private string parseResolution(KnownEXIFIDCodes resolutionAxis)
        {
            EXIFTagNumeric tgEnUnits = Downcast<EXIFTagNumeric>(this[KnownEXIFIDCodes.ResolutionUnit]);
            EXIFTagRational tgEnRes = Downcast<EXIFTagRational>(this[resolutionAxis]);
            string sRes = "";
            // Both the unit tag and the axis tag are needed; if either is missing the result is
            // empty.
            if (tgEnUnits != null && tgEnRes != null)
            {
                try
                {
                    EXIFRational rat = tgEnRes.Value;
                    float fv = rat.ToFloat();
                    sRes = string.Format("{0:N0}", fv);
                    // Unit 3 means centimetres; 2 and any other value are shown as dpi. 72/1 with
                    // unit 2 gives 72 dpi.
                    switch (tgEnUnits.Value)
                    {
                        case 2:
                            sRes += " dpi";
                            break;
                        case 3:
                            sRes += " dpcm";
                            break;
                        default:
                            sRes += " dpi";
                            break;
                    }
                }
                catch { }
            }
            return sRes;
        }

        private PixelFormat pixelFormat;
        public PixelFormat PixelFormat { get { return pixelFormat; } }

        public Size Size { get { return size; } }
        //
        // loading
        //
        // creates/updates tgtblItems
        //
        public void LoadFromImage(Image img, bool bThumbnail)
        {
            // Thumbnail and tags are cleared first so nothing from an earlier image survives, even
            // when img is null. The caller keeps ownership of img.
            DisposeThumbnail();
            TagTable.Clear();
            if (img != null)
            {
                CaptureProperties(img);
                if (bThumbnail)
                    CreateThumbnail(img);
            }
        }
        //
        // load from an existing image
        // you own the image--caller retains disposal responsibility
        //
        public Image ReloadImage(bool bThumbnail)
        {
            DisposeThumbnail();
            TagTable.Clear();
            // This image comes from Image.FromFile, which keeps the file locked until the image is
            // disposed.
            Image img = LoadImageFromFile();
            if (img != null)
            {
                CaptureProperties(img);
                if (bThumbnail)
                    CreateThumbnail(img);
            }
            return img;
        }
        public void ReloadFromImage(bool bThumbnail)
        {
            Image img = ReloadImage(bThumbnail);
            if (img != null)
            {
                // Disposing releases the file lock taken by Image.FromFile.
                img.Dispose();
                img = null;
            }
        }
        //
        //
        public void Reload() { ReloadFromImage(false); }
        //
        public void DisposeThumbnail()
        {   
            if (bmpThumbNail != null)
            {
                bmpThumbNail.Dispose();
                bmpThumbNail = null;
            }
        }
        //
        // thumbnail methods
        //
        public Size ThumbnailSize { get { return szThumbNail; } set { szThumbNail = value; } }
        public Size CurrentThumbnailSize()
        {
            if (bmpThumbNail == null)
            {
                // 0 by 0 means no thumbnail has been built yet.
                return (new Size(0, 0)); 
            }
            else
            {
                return bmpThumbNail.Size;
            }
        }
        public void CreateThumbnail()
        {
            // The full image is disposed once the thumbnail has been drawn from it.
            using (Image img = LoadImageFromFile())
            {
                CreateThumbnail(img);
            }
        }
        public void CreateThumbnail(Size szThumbNail)
        {   // recompute size before using in create thumbnail
            // Stored first so CreateThumbnail picks up the new box.
            this.szThumbNail = szThumbNail;
            CreateThumbnail();
        }
        //
        // optionally cause rescaling of the thumbnail
        //
        private Bitmap bmpThumbNail;

        private void CreateThumbnail(Image img)
        {
            // Any earlier thumbnail bitmap is released before the field is replaced.
            DisposeThumbnail();

            Size szT = szThumbNail;
            // Without rescaling, the box is narrowed to the image's aspect ratio. A 100x100 box
            // and a 4000x3000 image give 100x75. A 3000x4000 image first gives 100x133, then both
            // sides are scaled by 100/133 to about 75x100.
            if (bRescaleThumbnails == false)
            {
                // deal with unequal orientations in default size

                float base_aspect = 1.0f * img.Height / img.Width;
                szT.Height = (int)(base_aspect * szT.Width);
                if (szT.Height > szThumbNail.Height)
                {
                    base_aspect = (1.0f * szThumbNail.Height) / szT.Height;
                    szT = new Size(
                        (int)(base_aspect * szT.Width), 
                        (int)(base_aspect * szT.Height)); 
                }
            }

            // With rescaling on, the bitmap is exactly the configured thumbnail size whatever the
            // shape of the image.
            bmpThumbNail = new Bitmap(szT.Width, szT.Height);
            using (Graphics g = Graphics.FromImage(bmpThumbNail))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                // scaling illustrated: we are computing how the base image
                // will get cut up so it fits into the Bitmap target while preserving its aspect ratio
                // the base image is kind of "magnified" by the factor dRatioX in both x&y,
                // then subdivided into a grid of rectangles. one of the rects is taken as
                // the entire image.  Instead of computing all the rects, we pick a reasonable
                // one by scaling with a common factor.
                double dRatioX = (1.0 * img.Width) / bmpThumbNail.Width;
                double dRatioY = (1.0 * img.Height) / bmpThumbNail.Height;
                Rectangle rtImg;

                // The larger of the two ratios wins, so the drawn rectangle fits the bitmap on
                // both axes and always starts at the top-left corner. With rescaling on, a 100x100
                // box and a 4000x3000 image give ratios 40 and 30 and a 100x75 rectangle, leaving
                // the bottom 25 rows undrawn.
                if (dRatioX > dRatioY)
                {
                    // select x to squeeze the image: new x covers target x region
                    if (((img.Height) / dRatioX) < bmpThumbNail.Height)
                    {
                        rtImg = new Rectangle(0, 0, (int)(img.Width / dRatioX), (int)(img.Height / dRatioX));
                    }
                    else
                    {
                        rtImg = new Rectangle(0, 0, (int)(img.Width / dRatioY), (int)(img.Height / dRatioY));
                    }
                }
                else // dRatioX <= dRatioY
                {
                    // select y to squeeze the image: new y covers target y region
                    if (((img.Width) / dRatioY) < bmpThumbNail.Width)
                    {
                        rtImg = new Rectangle(0, 0, (int)(img.Width / dRatioY), (int)(img.Height / dRatioY));
                    }
                    else
                    {
                        rtImg = new Rectangle(0, 0, (int)(img.Width / dRatioX), (int)(img.Height / dRatioX));
                    }
                }
                g.DrawImage(
                    // src image
                    img,
                    // destination rect
                    rtImg,
                    // source rect
                    0, 0, img.Width, img.Height,
                    // unit of measurement
                    GraphicsUnit.Pixel
                    );
            }
        }
        //
        // helper add method
        //
        public EXIFTagBase AddPropertyItem(
            KnownEXIFIDCodes code, DateTime dt)
        {
            EXIFTagBase tg = EXIFTagBase.Create(code, dt);
            return Add(tg);
        }
        protected EXIFTagBase AddPropertyItem(
            KnownEXIFIDCodes code, string sData)
        {
            return Add(EXIFTagBase.Create(code, sData));
        }
        public EXIFTagBase AddPropertyItem(
            KnownEXIFIDCodes code, Byte[] abData)
        {
            return Add(EXIFTagBase.Create(code, abData));
        }
        public bool RemovePropertyItem(KnownEXIFIDCodes code)
        {
            // Only marks the tag; it is dropped from the table and from the image on the next
            // UpdateAllProperties. Returns false when the tag is absent or already deleted.
            EXIFTagBase tgRemove = ItemForEXIFCode(code);
            if (tgRemove != null)
            {
                // mark the item for removal
                tgRemove.Deleted = true;
            }
            return (tgRemove != null);
        }

        public EXIFTagBase Add(EXIFTagBase expi)
        {
            // remove existing with same code
            EXIFTagBase tgRemove;
            // The table is keyed by code, so a tag stored under expi.Code with another code means
            // the table is inconsistent.
            if (tgtblItems.ContainsKey(expi.Code))
            {
                tgRemove = TagTable[expi.Code];
                if (tgRemove.Code != expi.Code)
                    throw new EXIFTagException(
                        "internal hashing error in image property handling");
                TagTable.Remove(expi.Code);
            }
            // The table holds a clone, never expi itself, so later edits must go through the
            // returned tag. It is marked Dirty so the next update writes it.
            EXIFTagBase tgNew = EXIFTagBase.Clone(expi);
            TagTable[tgNew.Code] = tgNew;
            tgNew.Dirty = true;
            return tgNew;
        }
        public void SetDate(DateTime dt)
        {
            AddPropertyItem(KnownEXIFIDCodes.DateTimeOriginal, dt);
        }
        //Note:  update saves tgtblItems to the underlying image file
        //
        public void Update()
        {
            Update(null, false);
        }
        public void Update(string sFileNamePathAlternate)
        {
            Update(sFileNamePathAlternate, false);
        }
        //
        // utility
        //
        private static void CloneImageProperties(Image imga, Image imgb)
        {
            int[] rgpId = imga.PropertyIdList;
            PropertyItem pi;
            foreach (int ipi in rgpId)
            {
                try
                {
                    pi = imga.GetPropertyItem(ipi);
                    // Items that cannot be read or set are skipped silently.
                    imgb.SetPropertyItem(pi);
                }
                catch { }
            }
        }
        // 
        // method:  load and clone the original image
        //
        private Image LoadImageFromFile()
        {
            return LoadImageFromFile(false);
        }
        private Image LoadImageFromFile(bool bCloneImage)
        {
            // The one flag governs both cloning the pixels and copying the property items.
            return LoadImageFromFile(sImageFileName, bCloneImage, bCloneImage);
        }
        //
        //
        public static Image CloneImageFromFile(string sFileName, Size sz)
        {
            return CloneImageFromFile(sFileName, sz, true); // true->preserve aspect
        }
        public static Image CloneImageFromFile(string sFileName, Size sz, bool bPreserveAspect)
        {
            return LoadImageFromFile(sFileName, true, true, sz, bPreserveAspect);
        }
        //
        // image import will return an image with the pixel format
        // of the original.  We often want to set that to something more
        // convenient.  Since the image carries its own pixel format, along
        // with its own images properties, we need to transfer that over
        // to the new imge, since we want to safely release the old one.
        // Issue--is it easy to capture/return the original assumed dimensions
        // in our consideration of pixel_format/dpi information, since we are
        // sort of destroying the original format for easy manipulation.  Note
        // that the actual image resolution (pixel-for-pixel after swithch is preserved)
        //
        public static Image LoadImageFromFile(string sFileName, 
            bool bCloneImage, 
            bool bCloneProperties)
        {
            // Width -1 requests a clone at the original size.
            return LoadImageFromFile(sFileName, bCloneImage, bCloneProperties, 
                new Size(-1, -1), // flags an origianl size clone
                true);
        }
        //
        // will return, if it is either a clone, or a resized clone
        //
        public static Image LoadImageFromFile(string sFileName, 
            bool bCloneImage, 
            bool bCloneProperties,
            Size sz, 
            bool bPreserveAspect)
        {
            Image img = null;
            Trace.WriteLine(
                string.Format("EXIFTaggedImage.LoadImageFromFile: load '{0}'", sFileName));
            try
            {
                if (!File.Exists(sFileName))
                {
                    throw new EXIFTagException(new FileNotFoundException(sFileName), 
                        "Image file to load does not exist");
                }
                // Without cloning the caller gets this image, which keeps sFileName locked until
                // it is disposed.
                img = Image.FromFile(sFileName);
                if (bCloneImage)
                {
                    Image imgOriginal = null;
                    if (sz.Width > 0)
                    {   // scale 
                        if (bPreserveAspect)
                        {   // preserve image while scaling
                            sz = ImageUtilities.ResizePreserveAspect(img.Size, sz);
                        }
                    }
                    else
                    {   // size not specified--clone original
                        sz = img.Size;
                    }
                    // Redrawn into a 24 bpp RGB copy so the source can be disposed, which releases
                    // its lock on the file.
                    imgOriginal = ImageUtilities.SafeCloneImage(
                        img,
                        PixelFormat.Format24bppRgb,
                        sz);
                    if (bCloneProperties)
                    {
                        CloneImageProperties(img, imgOriginal);
                    }
                    img.Dispose();
                    img = imgOriginal;

                    // update the properties of the image to reflect the
                    // image cloning operation, if any took place:
                    //
                    if (sz.Width > 0)
                    {

                        // sz now always holds the final size, so for any non-empty image the pixel
                        // dimension tags are rewritten on every clone. DateTimeDigitized is set to
                        // the load time.
                        EXIFTagBase xdTg = EXIFTagBase.Create(KnownEXIFIDCodes.PixelXDimension, img.Size.Width);
                        EXIFTagBase ydTg = EXIFTagBase.Create(KnownEXIFIDCodes.PixelYDimension, img.Size.Height);
                        EXIFTagBase createTg = EXIFTagBase.Create(KnownEXIFIDCodes.DateTimeDigitized, DateTime.Now);
                        PropertyItem xdProp = xdTg.CreatePropertyItem();
                        PropertyItem ydProp = ydTg.CreatePropertyItem();
                        PropertyItem createProp = createTg.CreatePropertyItem();
                        //
                        // GDI+ under Mono takes no tags on a bitmap made in memory; there the clone
                        // goes without them, as CloneImageProperties skips what cannot be set.
                        try
                        {
                            img.SetPropertyItem(xdProp);
                            img.SetPropertyItem(ydProp);
                            img.SetPropertyItem(createProp);
                        }
                        catch { }
                    }

                }
            }
            catch (Exception ex)
            {
                // Every failure, including the missing-file case above, reaches the caller as an
                // EXIFTagException.
                throw new EXIFTagException(ex,
                    "EXIFTaggedImage.LoadImageFromFile: can't load '{0}'",
                    sFileName);
            }
            return img;
        }
        //
        // test for dirtiness
        //
        public bool Dirty
        {
            get
            {
                bool bDirty = false;
                foreach (EXIFTagBase tgi in TagTable.Values)
                {
                    // Deleted tags count as unsaved changes.
                    if (tgi.Dirty || tgi.Deleted)
                    {
                        bDirty = true;
                        break;
                    }
                }
                return bDirty;
            }
        }
        //
        //
        //
        public void UpdateAllProperties(Image img, bool bCloneImage = false)
        {
            EXIFTagTable newTagTbl = new EXIFTagTable();
            PropertyItem pi;
            EXIFTagBase tg;
            Image imgLoaded = null;   // loaded here, and so released here
            //
            foreach (EXIFTagBase tgi in TagTable.Values)
            {
                // With bCloneImage every tag is written; otherwise only dirty and deleted ones.
                // The image is loaded only when the first such tag is met.
                if (tgi.Dirty || tgi.Deleted || bCloneImage)
                {
                    if (img == null) // cloned
                        img = imgLoaded = LoadImageFromFile(bCloneImage);
                    if (tgi.Deleted)
                    {
                        try
                        {
                            // Removing an id the image does not carry throws, and that is ignored
                            // here.
                            img.RemovePropertyItem((int)tgi.Code);
                        }
                        catch
                        {
                            // ignore remove property erors
                        }
                        // Deleted tags are not copied into the new table, so they disappear from
                        // this object as well as from the image.
                        continue; // remove from list
                    }
                    if (tgi.Dirty || bCloneImage)
                    {
                        // Cleared before the clone so the copy kept in the new table starts clean.
                        tgi.Dirty = false;    // reset its dirty flag
                                              // create a PropertyItem from value cache
                        pi = tgi.CreatePropertyItem();
                        // GDI+ under Mono takes no tags on the clone drawn in memory; that clone
                        // is saved without them, and this object keeps them.
                        try
                        {
                            img.SetPropertyItem(pi);
                        }
                        catch
                        {
                            if (!bCloneImage) throw;
                        }
                    }
                }
                tg = tgi.Clone();
                newTagTbl.Add(tg.Code, tg);
            }
            TagTable.Clear();
            tgtblItems = newTagTbl;
            if (imgLoaded != null)
                imgLoaded.Dispose();
        }
        //
        // Note:  update must support a file name path alternate.  The typical
        // usage is to extend an existing file, so that if you supply a file
        // name path argument of null, it will use and update the file name
        // path strings in its cached image.
        //
        public void Update(string sFileNamePathAlternate, bool bCloneImage)
        {
            // Added before the properties are written, so the Software tag goes out in the same
            // pass.
            if (AddSoftwareTag)
            {
                // add the software tag into the property table
                EXIFTagBase tgTxt = EXIFTagBase.Create(
                    KnownEXIFIDCodes.Software, 
                    SoftwareTagString);
                Add(tgTxt);
            }

            Image img = null;
            if (sFileNamePathAlternate != null || bCloneImage || Dirty)
            {
                img = LoadImageFromFile(bCloneImage);
            }
            UpdateAllProperties(img, bCloneImage);

            // if image exists, save the updated image
            //
            if (img != null)
            {
                // Locking on the type serializes saves from all instances within this process. It
                // has no effect across processes.
                lock (typeof(EXIFTaggedImage))
                {
                    string sFileNamePath = sImageFileName;
                    if (sFileNamePathAlternate != null)
                    {
                        sFileNamePath = sFileNamePathAlternate;
                    }

                    string sExt = Path.GetExtension(sFileNamePath);
                    // The output format follows the target's extension, not the source file's.
                    ImageFormat ifmt = ImageUtilities.GetImageFormatFromExtension(sExt);
                    string sTempPath = sFileNamePath;
                    bool bExists = File.Exists(sFileNamePath);
                    FileStream fs = null;   // image file stream

                    if (bExists)
                    {
                        // use temp file for save, since we can't update in place
                        // the original image is locked by linked to the file,
                        // and will be corrupted if overwritten
                        const string sExtTemp = ".tmp";
                        string sDirPathTemp = Path.GetDirectoryName(sTempPath);
                        // The temp file is created beside the target and named tmp_000.tmp to
                        // tmp_099.tmp.
                        fs = GetTempFileStream(
                            sDirPathTemp,
                            sExtTemp,
                            out sTempPath);
                        if (fs == null)
                            throw new EXIFTagException(
                                "EXIFTaggedImage.Update: unable to create temporary image file");
                    }
                    else
                    {   // file does not exist, go thru a likely
                        // scenario of leaving it empty while reserving it
                        fs = TryOpen(
                            sFileNamePath,
                            FileMode.CreateNew,
                            FileAccess.ReadWrite,
                            FileShare.None);
                        if (fs == null)
                            throw new EXIFTagException(
                                "EXIFTaggedImage.Update: unable to create new image file");
                    }

                    //  while locked, do the save
                    img.Save(fs, ifmt);
                    // The temp stream was opened with FileShare.None, so it must be closed before
                    // the Move below can rename the file.
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                    img.Dispose();
                    img = null;
                    //
                    // img lock is freed at this point
                    //

                    if (bExists)
                    {
                        // replace current file with temp file
                        File.Delete(sFileNamePath);
                        File.Move(sTempPath, sFileNamePath);
                    }
                    // Later reloads and updates use the file just written.
                    sImageFileName = sFileNamePath;  // save current filename
                }
            }
        }

        public void Dispose()
        {
            // Pending tag changes are written out on disposal. Any exception from Update
            // propagates out of Dispose.
            if (Dirty)
            {
                Update();
            }
            TagTable.Clear();
            DisposeThumbnail();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Enumerates every stored tag, including ones marked Deleted, unlike the indexer.
            return TagTable.Values.GetEnumerator();
        }
        //
        // one strategy of cloning:  clone image to a filename, and
        // return the new tagged image, which can then be updated separately
        // from the original, for non-destructive editing.
        //
        // Note that cloning accomplishes the image load and store, renaming
        // the new image copy.
        //
        public EXIFTaggedImage CloneTo(string sFileNameNew, bool bCloneImage)
        {
            EXIFTaggedImage tg = new EXIFTaggedImage();
            tg.sImageFileName = this.sImageFileName;
            tg.szThumbNail = this.szThumbNail;
            // The copy reports PixelFormat.Undefined until it loads an image.
            tg.pixelFormat = PixelFormat.Undefined;
            tg.size = this.size;
            EXIFTagBase tgit;
            foreach (EXIFTagBase tgi in TagTable.Values)
            {
                tgit = tgi.Clone();
                // Add clones again and marks each tag Dirty on the copy.
                tg.Add(tgit);   // deep add on the image clone tag table
            }
            // save the new image
            tg.Update(sFileNameNew, bCloneImage);
            return tg;
        }
        public EXIFTaggedImage Clone()
        {
            string sExt = Path.GetExtension(sImageFileName);
            // Reserves an empty file in the temp folder with the same extension. Because that file
            // exists, the save below goes through a temp file and replaces it.
            string sSaveFileName = GetTempFileName(null, sExt);
            return CloneTo(sSaveFileName, false);
        }
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
