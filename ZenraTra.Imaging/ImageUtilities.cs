using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;


namespace ZenraTra.Imaging {
    /// <summary>
    /// utilities and extensions related to images and imaging
    /// </summary>
    public class ImageUtilities {
        /// <summary>
        /// reformat an image
        /// </summary>
        /// <param name="img">the source image</param>
        /// <param name="pxf">new pixel format</param>
        /// <returns>reformatted copy of source image</returns>
        public static Image SafeCloneImage(Image img, PixelFormat pxf) {
            // img must actually be a Bitmap; any other Image subclass, such as a Metafile, makes
            // this cast throw InvalidCastException.
            return SafeCloneBitmap((Bitmap)img,pxf);
        }

        /// <summary>
        /// reformat and resize an image
        /// </summary>
        /// <param name="img">the image to reformat</param>
        /// <param name="pxf">pixel format</param>
        /// <param name="sz">size</param>
        /// <returns>reformatted image</returns>
        public static Image SafeCloneImage(Image img, PixelFormat pxf, Size sz) {
            // the same Bitmap requirement applies as in the overload above; sz may differ from the
            // source size, in which case the picture is stretched to fit it.
            return SafeCloneBitmap((Bitmap)img, pxf, sz);
        }

        /// <summary>
        /// reformat an image into 24bit pixel RGB
        /// </summary>
        /// <param name="img">the source image</param>
        /// <returns>reformatted copy of source image</returns>
        /// <remarks>
        /// <para>C# image objects are usually GDI+ wrappers.  When an application disposes of these objects, the wrapper object is disposed (destroyed) but its reference, here 'img' is unaffected.  That is, C# thinks that the now-disposed wrapper object is still usable.  Calling this method with a disposed image generates an exception.  We try here to reformat it and provide a copy, just in case we're called after the object is disposed.</para>
        /// </remarks> 
        public static Image SafeCloneImage(Image img) {
            return SafeCloneImage(img, PixelFormat.Format24bppRgb);
        }

        /// <summary>
        /// perform SafeCloneImage on a bitmap
        /// </summary>
        /// <param name="bmpa">bitmap to be cloned</param>
        /// <returns>reformatted bitmap</returns>
        public static Bitmap SafeCloneBitmap(Bitmap bmpa) {
            return SafeCloneBitmap(bmpa, PixelFormat.Format24bppRgb);
        }

        /// <summary>
        /// perform SafeCloneBitmap with a specified pixel format
        /// </summary>
        /// <param name="bmpa">bitmap to be cloned</param>
        /// <param name="pxf">new pixel format</param>
        /// <returns>reformatted bitmap</returns>
        public static Bitmap SafeCloneBitmap(Bitmap bmpa, PixelFormat pxf) {
            // keeping the source size makes this a pure pixel format conversion.
            return SafeCloneBitmap(bmpa, pxf, bmpa.Size);
        }

        /// <summary>
        /// perform SafeCloneBitmap with a specified pixel format and size
        /// </summary>
        /// <param name="bmpa">bitmap to be cloned</param>
        /// <param name="pxf">new pixel format</param>
        /// <param name="sz">new size</param>
        /// <returns>reformatted bitmap</returns>
        public static Bitmap SafeCloneBitmap(Bitmap bmpa, PixelFormat pxf, Size sz) {
            // a fresh bitmap is drawn into rather than cloned, so the result shares no pixels with
            // bmpa and the caller owns and must dispose it. A zero or negative width or height
            // makes this constructor throw.
            Bitmap bmpb = new Bitmap(sz.Width, sz.Height, pxf);
            using (Graphics grfx = Graphics.FromImage(bmpb)) {
                Rectangle recSource = new Rectangle(new Point(0, 0), bmpb.Size);
                // drawing into a rectangle that covers the whole target stretches the source to
                // fill it, so the format change and any resize happen in one step; 200x100 drawn
                // into 100x100 is squeezed horizontally, not cropped.
                grfx.DrawImage(bmpa, recSource);
            }
            return bmpb;
        }

        /// <summary>
        /// given an image size, return the size that resizes it with the same aspect
        /// ratio into a desired non-square size
        /// </summary>
        /// <param name="szImage">source image size</param>
        /// <param name="szDesired">target image size</param>
        /// <returns>resulting size</returns>
        public static Size ResizePreserveAspect(Size szImage, Size szDesired) {
            // the scale is the smaller of the width and height ratios, so the result fits inside
            // the target. Example: 400x300 toward 200x200 gives a ratio of 0.5 and a size of
            // 200x150; 300x400 uses the height ratio and gives 150x200.
            float fRatio = Math.Min(
                (float)szDesired.Height / (float)szImage.Height,
                (float)szDesired.Width / (float)szImage.Width);
            // the cast truncates, so 0.333 x 100 becomes 33 and is never rounded up.
            int iWidth = (int)(fRatio * szImage.Width);
            int iHeight = (int)(fRatio * szImage.Height);
            return new Size(iWidth, iHeight);
        }

        /// <summary>
        /// return an ImageFormat constant corresponding to a file extension
        /// </summary>
        /// <param name="spath">the target path</param>
        /// <returns>appropriate ImageFormat object</returns>
        public static ImageFormat ImageFormatFromPath(String spath) {
            // Path.GetExtension keeps the leading dot, which the case labels below expect; a path
            // without an extension yields an empty string and so a null result.
            return GetImageFormatFromExtension(Path.GetExtension(spath));
        }

        /// <summary>
        /// return an ImageFormat constant corresponding to a file extension
        /// </summary>
        /// <param name="sext">the file extension</param>
        /// <returns>appropriate ImageFormat object</returns>
        public static ImageFormat GetImageFormatFromExtension(String sext) {
            ImageFormat imgfmt = null;
            // sext must not be null. Matching ignores case, so ".JPG" works, but only the exact
            // spellings listed map to a format; anything else leaves imgfmt null, and callers must
            // check for that.
            switch (sext.ToLower()) {
                case ".bmp":
                    imgfmt = ImageFormat.Bmp;
                    break;
                case ".emf":
                    imgfmt = ImageFormat.Emf;
                    break;
                case ".exif":
                    imgfmt = ImageFormat.Exif;
                    break;
                case ".gif":
                    imgfmt = ImageFormat.Gif;
                    break;
                case ".jpg":
                case ".jpeg":
                    imgfmt = ImageFormat.Jpeg;
                    break;
                case ".png":
                    imgfmt = ImageFormat.Png;
                    break;
                case ".tiff":
                    imgfmt = ImageFormat.Tiff;
                    break;
                case ".wmf":
                    imgfmt = ImageFormat.Wmf;
                    break;
            }
            return imgfmt;
        }

        /// <summary>
        /// Retrieve system specific information about an appropriate directory to
        /// be used for temporary scratch space
        /// </summary>
        /// <returns>the path to a temporary directory</returns>
        public static string GetTempPath() {
            // the tmp and temp variables are consulted only when the framework returns nothing,
            // and the result can still be null if neither is set.
            string sPath = Path.GetTempPath();
            if (sPath == null || sPath.Length == 0) {
                sPath = System.Environment.GetEnvironmentVariable("tmp");
            }
            if (sPath == null || sPath.Length == 0) {
                sPath = Environment.GetEnvironmentVariable("temp");
            }
            return sPath;
        }

    }
}
