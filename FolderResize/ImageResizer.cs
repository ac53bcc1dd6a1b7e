using System;
using System.Drawing;
using System.Drawing.Imaging;
using ZenraTra.Imaging;

namespace FolderResize
{
    /// <summary>
    /// The engine of the batch: it turns one image as its EXIF orientation or the chosen rotation
    /// says, scales it to a width with the aspect kept, and sets the tags of the new image.
    /// </summary>
    public class ImageResizer
    {
        public bool Resize { get; set; }
        /// <summary>
        /// -1 whenever resizing is off.
        /// </summary>
        public float ResizedWidth { get; set; }
        public ERotateType Rotation { get; set; }
        /// <summary>
        /// Strips every tag and adds none, whatever SuppressGPS and AddSoftwareTag say.
        /// </summary>
        public bool RemoveAllProperties { get; set; }
        public bool SuppressGPS { get; set; }
        public bool AddSoftwareTag { get; set; }
        public string SoftwareTagText { get; set; }
        public long Quality { get; set; }

        /// <summary>
        /// GPS tags carry the ids 0x0000 to 0x001F.
        /// </summary>
        protected static int iLastGPSId = 0x001F;

        public enum ERotateType
        {
            Exif,
            None,
            Clockwise90,
            Clockwise180,
            Clockwise270
        }

        /// <summary>
        /// One entry of the rotation list; Description is what the combo box shows.
        /// </summary>
        public class RotateChoice
        {
            public ERotateType RotateType;
            public string Description;
            public RotateFlipType RotateFlip;

            public RotateChoice(ERotateType RotateType, string Description, RotateFlipType RotateFlip)
            {
                this.RotateType = RotateType;
                this.Description = Description;
                this.RotateFlip = RotateFlip;
            }

            public override string ToString()
            {
                return Description;
            }
        }

        /// <summary>
        /// The form takes index 0 by default and index 1 when Repair Orientation is off, so the
        /// order matters.
        /// </summary>
        public static RotateChoice[] RotationChoices = new RotateChoice[]
        {
            new RotateChoice(ERotateType.Exif, "From EXIF", RotateFlipType.RotateNoneFlipNone),
            new RotateChoice(ERotateType.None, "None", RotateFlipType.RotateNoneFlipNone),
            new RotateChoice(ERotateType.Clockwise90, "90 degrees", RotateFlipType.Rotate90FlipNone),
            new RotateChoice(ERotateType.Clockwise180, "180 degrees", RotateFlipType.Rotate180FlipNone),
            new RotateChoice(ERotateType.Clockwise270, "270 degrees", RotateFlipType.Rotate270FlipNone),
        };

        private static RotateChoice FindChoice(ERotateType rt)
        {
            return Array.Find(RotationChoices, rc => rc.RotateType == rt);
        }

        /// <summary>
        /// The turn that an EXIF orientation asks for: 3 is upside down, 6 and 8 lie on their
        /// side. Every other value, mirrored ones included, leaves the image as it is.
        /// </summary>
        private static RotateChoice ChoiceForOrientation(int iOrientation)
        {
            switch (iOrientation)
            {
                case 3:
                    return FindChoice(ERotateType.Clockwise180);
                case 6:
                    return FindChoice(ERotateType.Clockwise90);
                case 8:
                    return FindChoice(ERotateType.Clockwise270);
                default:
                    return FindChoice(ERotateType.None);
            }
        }

        /// <summary>
        /// One JPEG quality of the quality list.
        /// </summary>
        public class QualityHolder
        {
            public long Quality;

            public QualityHolder(long Quality)
            {
                this.Quality = Quality;
            }

            public override string ToString()
            {
                return Quality.ToString();
            }

            /// <summary>
            /// The best quality comes first, so it is the form's default.
            /// </summary>
            public static QualityHolder[] DefaultHolders()
            {
                return new QualityHolder[]
                {
                    new QualityHolder(100), new QualityHolder(90), new QualityHolder(80),
                    new QualityHolder(70), new QualityHolder(50),
                };
            }
        }

        /// <summary>
        /// The outcome of one image; disposing it disposes both images.
        /// </summary>
        public class Results : IDisposable
        {
            public bool Success;
            public Exception Exception;
            public Size OldSize;
            public Size NewSize;
            /// <summary>
            /// The EXIF value, 0 when the image has no orientation tag.
            /// </summary>
            public int OldOrientation;
            public RotateChoice RotationUsed;
            public Image ImageOld;
            public Image ImageNew;
            protected ImageFormat imgfmt;
            protected long lQuality;

            public Results(ImageFormat imgfmt, long lQuality)
            {
                this.imgfmt = imgfmt;
                this.lQuality = lQuality;
            }

            /// <summary>
            /// Saves in the format given to ResizeRotateImage, a JPEG at the chosen quality.
            /// </summary>
            public void SaveNewImage(string sPath)
            {
                if (!imgfmt.Equals(ImageFormat.Jpeg))
                {
                    ImageNew.Save(sPath, imgfmt);
                    return;
                }

                ImageCodecInfo ici = Array.Find(ImageCodecInfo.GetImageEncoders(),
                    ic => ic.FormatID == ImageFormat.Jpeg.Guid);
                using (EncoderParameters eps = new EncoderParameters(1))
                {
                    eps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, lQuality);
                    ImageNew.Save(sPath, ici, eps);
                }
            }

            public void Dispose()
            {
                if (ImageOld != null)
                    ImageOld.Dispose();
                if (ImageNew != null)
                    ImageNew.Dispose();
                ImageOld = ImageNew = null;
            }
        }

        /// <summary>
        /// The turn comes first, then the resize. Any failure is returned in the results, never
        /// thrown.
        /// </summary>
        public Results ResizeRotateImage(string sImage, ImageFormat imgfmt)
        {
            Results rslt = new Results(imgfmt, Quality);
            try
            {
                // The original image is kept as it was loaded, with its own tags, for the review.
                Image imgOld = EXIFTaggedImage.LoadImageFromFile(sImage, false, false);
                rslt.ImageOld = imgOld;
                rslt.OldSize = imgOld.Size;

                EXIFTaggedImage tgimg = new EXIFTaggedImage(imgOld, false, sImage);
                EXIFTagNumeric tgOrient = EXIFTagBase.Downcast<EXIFTagNumeric>(
                    tgimg[KnownEXIFIDCodes.Orientation]);
                rslt.OldOrientation = (tgOrient == null) ? 0 : tgOrient.Value;
                rslt.RotationUsed = (Rotation == ERotateType.Exif) ?
                    ChoiceForOrientation(rslt.OldOrientation) : FindChoice(Rotation);

                // A decoded copy keeps the source's tags and, unlike a bitmap drawn in memory,
                // takes tags and turns under GDI+ on Mono too.
                Image imgNew = (Image)imgOld.Clone();
                if (RemoveAllProperties)
                {
                    foreach (int id in imgNew.PropertyIdList)
                        imgNew.RemovePropertyItem(id);
                }
                else
                {
                    if (SuppressGPS)
                    {
                        foreach (int id in imgNew.PropertyIdList)
                            if (id <= iLastGPSId)
                                imgNew.RemovePropertyItem(id);
                    }
                    if (rslt.RotationUsed.RotateType != ERotateType.None)
                        imgNew.SetPropertyItem(EXIFTagBase.Create(KnownEXIFIDCodes.Orientation, 1).CreatePropertyItem());
                    if (AddSoftwareTag)
                        imgNew.SetPropertyItem(EXIFTagBase.Create(KnownEXIFIDCodes.Software, SoftwareTagText).CreatePropertyItem());
                }
                imgNew.RotateFlip(rslt.RotationUsed.RotateFlip);

                if (ResizedWidth > 0)
                {
                    Size sz = new Size((int)ResizedWidth,
                        (int)(ResizedWidth * imgNew.Height / imgNew.Width));
                    Image imgScaled = ImageUtilities.SafeCloneImage(imgNew, PixelFormat.Format24bppRgb, sz);
                    foreach (PropertyItem pi in imgNew.PropertyItems)
                    {
                        // GDI+ under Mono takes no tags on a bitmap made in memory, so there the
                        // scaled image goes without them.
                        try
                        {
                            imgScaled.SetPropertyItem(pi);
                        }
                        catch { }
                    }
                    imgNew.Dispose();
                    imgNew = imgScaled;
                }
                rslt.ImageNew = imgNew;
                rslt.NewSize = imgNew.Size;

                rslt.Success = true;
            }
            catch (Exception ex)
            {
                rslt.Success = false;
                rslt.Exception = ex;
            }

            return rslt;
        }
    }
}
