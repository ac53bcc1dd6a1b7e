/*
 * Exercises the EXIF tag layer and the image helpers against a small JPEG fixture, checking the
 * exact values, strings and exceptions the public API yields. Fixture paths come from the shared
 * TestSupport helpers. Tests that write files first copy the fixture into a fresh folder, so the
 * fixture itself is never changed. An EXIFTaggedImage is read from a path or from a loaded Image,
 * edited through its indexer, Add, SetDate and RemovePropertyItem, then written back by Update,
 * UpdateAllProperties, Dispose or CloneTo; Dirty tracks pending edits between those steps.
 * ExifTypeDescriptor's table and EXIFMonitor.Monitor are static, so tests use tag ids of their own
 * and reset the monitor afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using ZenraTra.General;
using ZenraTra.Imaging;
using static FolderResize.Tests.TestSupport;

namespace FolderResize.Tests
{
    public class ImagingTests
    {
        /// <summary>
        /// Builds a fresh tag set from the fixture on every call, so edits made in one test never
        /// reach another through this helper.
        /// </summary>
        private static EXIFTaggedImage Tagged()
        {
            return new EXIFTaggedImage(Fixture("exif.jpg"));
        }

        /// <summary>
        /// Gives a test its own writable copy in a new folder, where rewritten files and sibling
        /// outputs can be created.
        /// </summary>
        private static string CopyOfFixture()
        {
            string sPath = Path.Combine(NewFolder(), "copy.jpg");
            File.Copy(Fixture("exif.jpg"), sPath);
            return sPath;
        }

        [Fact]
        public void ReadTags_EveryTagClassFromFileAndImage()
        {
            // Reads every tag class from the file: numeric, string, rational, date, multi-string,
            // UTF-16, byte, rational array and numeric array.
            EXIFTaggedImage tgimg = Tagged();
            Assert.Equal(new Size(40, 20), tgimg.Size);
            Assert.Equal(6, ((EXIFTagNumeric)tgimg[KnownEXIFIDCodes.Orientation]).Value);
            // an unsigned short with its top bit set stays positive
            Assert.Equal(65535, ((EXIFTagNumeric)tgimg[KnownEXIFIDCodes.ColorSpace]).Value);
            Assert.Equal(1, ((EXIFTagNumeric)tgimg[KnownEXIFIDCodes.GainControl]).Value);
            Assert.Equal("Acme Z1", ((EXIFTagString)tgimg[KnownEXIFIDCodes.Model]).Value);
            // A rational's ToString gives numerator/denominator as stored, without reducing.
            Assert.Equal("72/1", tgimg[KnownEXIFIDCodes.XResolution].ToString());
            Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7), ((EXIFTagDateTime)tgimg[KnownEXIFIDCodes.DateTimeOriginal]).Value);
            Assert.Equal("hello comment", ((EXIFTagMultiString)tgimg[KnownEXIFIDCodes.UserComment]).Value);
            Assert.Equal("Titel", ((EXIFTagUnicodeString)tgimg[KnownEXIFIDCodes.XPTitle]).Value);
            // ExifVersion holds raw bytes, so the test decodes them as ASCII to compare.
            Assert.Equal("0232", Encoding.ASCII.GetString(((EXIFTagBytes)tgimg[KnownEXIFIDCodes.ExifVersion]).Value));
            // GPS tags carry ids that the enum does not name
            EXIFTagRationalArray tgLat = (EXIFTagRationalArray)tgimg[(KnownEXIFIDCodes)2];
            // Each element of a rational array is followed by a space, the last one included,
            // hence the trailing blank.
            Assert.Equal("10/1 30/1 0/1 ", tgLat.ToString());
            Assert.Equal(new[] { 2, 3, 0, 0 }, ((EXIFTagNumericArray)tgimg[KnownEXIFIDCodes.UnknownCode]).Value);

            // InformationString gives the name and hex id, type and subtype, item count, byte size
            // and value: here one Short of 2 bytes holding 6.
            Assert.Equal("[Orientation (0x0112), Short/Normal] 1 items, 2 bytes: 6", tgimg[KnownEXIFIDCodes.Orientation].InformationString());
            // Print appends the decimal in parentheses: 1 divided by 125 is 0.008.
            Assert.Equal("1/125 (0.008)", tgimg[KnownEXIFIDCodes.ExposureTime].Print());
            // Dates print in the EXIF colon-separated form here, unlike the culture-formatted
            // DatePictureTaken readout.
            Assert.EndsWith(": 2021:03:04 05:06:07", tgimg[KnownEXIFIDCodes.DateTimeOriginal].InformationString());
            // Enumerating the image as a plain IEnumerable yields one EXIFTagBase per TagTable
            // entry.
            Assert.Equal(tgimg.TagTable.Count, ((IEnumerable)tgimg).Cast<EXIFTagBase>().Count());

            using (Image img = Image.FromFile(Fixture("exif.jpg")))
            {
                // Reading from an Image that is already loaded must give the same tags as reading
                // from the path.
                EXIFTaggedImage tgFromImage = new EXIFTaggedImage(img);
                Assert.Equal(tgimg.TagTable.Count, tgFromImage.TagTable.Count);
                // Equals compares tag contents across separately read instances; tags with
                // different ids compare unequal.
                Assert.True(tgimg[KnownEXIFIDCodes.Model].Equals(tgFromImage[KnownEXIFIDCodes.Model]));
                Assert.True(tgimg[(KnownEXIFIDCodes)2].Equals(tgFromImage[(KnownEXIFIDCodes)2]));
                Assert.False(tgimg[(KnownEXIFIDCodes)2].Equals(tgFromImage[(KnownEXIFIDCodes)4]));
            }
            // A tag the file lacks reads as null through the indexer rather than throwing.
            Assert.Null(tgimg[KnownEXIFIDCodes.Artist]);
        }

        [Fact]
        public void Readouts_ShowTheCameraSettings()
        {
            // The readout properties format tag values for display, with a unit where one applies.
            EXIFTaggedImage tgimg = Tagged();
            Assert.Equal("Flash", tgimg.FlashMode);
            Assert.Equal("35 mm", tgimg.FocalLength);
            Assert.Equal("1/125 s", tgimg.ExposureTime);
            Assert.Equal("5.6", tgimg.Aperture);
            Assert.Equal("Acme Z1", tgimg.Model);
            Assert.Equal("Acme", tgimg.Manufacturer);
            // A Software tag absent from the fixture yields an empty string, not null.
            Assert.Equal("", tgimg.SoftwareVersion);
            Assert.Equal("72 dpi", tgimg.HorizontalResolution);
            Assert.Equal("72 dpi", tgimg.VerticalResolution);
            DateTime dt = new DateTime(2021, 3, 4, 5, 6, 7);
            // The expected text is built with the same format string, so the check holds under any
            // current culture.
            Assert.Equal(string.Format("{0:d} {1:T}", dt, dt), tgimg.DatePictureTaken);
            Assert.Equal(dt, tgimg.GetPictureDateTime());
            // A date tag absent from the file returns the DateVoid sentinel instead of throwing.
            Assert.Equal(EXIFTagBase.DateVoid, tgimg.GetPictureDateTime(KnownEXIFIDCodes.DateTimeDigitized));
        }

        [Fact]
        public void EditTags_WriteBackInPlaceToAnotherFileAndByClone()
        {
            // Works on a copy because Update and Dispose below rewrite files.
            string sPath = CopyOfFixture();
            EXIFTaggedImage tgimg = new EXIFTaggedImage(sPath);
            Assert.False(tgimg.Dirty);
            tgimg.Add(EXIFTagBase.Create(KnownEXIFIDCodes.Artist, "Ann"));
            tgimg.SetDate(new DateTime(2020, 1, 2, 3, 4, 5));
            // RemovePropertyItem reports whether the tag was present, so a second removal of the
            // same id returns false.
            Assert.True(tgimg.RemovePropertyItem(KnownEXIFIDCodes.Model));
            Assert.False(tgimg.RemovePropertyItem(KnownEXIFIDCodes.Model));
            Assert.True(tgimg.Dirty);

            // the dirty tags reach an image in memory; the deleted one leaves it
            using (Image img = Image.FromFile(Fixture("exif.jpg")))
            {
                EXIFTaggedImage tgMem = new EXIFTaggedImage(img);
                tgMem.Add(EXIFTagBase.Create(KnownEXIFIDCodes.Artist, "Ann"));
                tgMem.RemovePropertyItem(KnownEXIFIDCodes.Model);
                // UpdateAllProperties pushes the edited tag set into the given Image's property
                // items, removals included, without writing any file.
                tgMem.UpdateAllProperties(img);
                // The stored ASCII value carries the NUL terminator added when the property item
                // is built.
                Assert.Equal("Ann\0", Encoding.ASCII.GetString(img.GetPropertyItem((int)KnownEXIFIDCodes.Artist).Value));
                Assert.DoesNotContain((int)KnownEXIFIDCodes.Model, img.PropertyIdList);
                Assert.Equal("Acme", tgMem.Manufacturer);
            }

            string sOther = Path.Combine(Path.GetDirectoryName(sPath), "other.jpg");
            // Updating to another path saves image and tags there, clears Dirty and makes that
            // path the FileName.
            tgimg.Update(sOther);
            Assert.False(tgimg.Dirty);
            Assert.Equal(sOther, tgimg.FileName);
            Assert.Equal("Ann", ((EXIFTagString)tgimg[KnownEXIFIDCodes.Artist]).Value);
            Assert.Equal("", tgimg.Model);
            Assert.Equal("Acme", tgimg.Manufacturer);
            // Saving stamps the Software tag with SoftwareTagString, where the fixture had none.
            Assert.Equal(EXIFTaggedImage.SoftwareTagString, tgimg.SoftwareVersion);
            using (Bitmap bmp = new Bitmap(sOther))
            {
                Assert.Equal(new Size(40, 20), bmp.Size);
                // The pixel sample shows the picture itself survived the save, not only the tags.
                Assert.True(bmp.GetPixel(5, 5).R > 200 && bmp.GetPixel(5, 5).G < 80);
            }

            // an update in place rewrites the file itself
            byte[] abBefore = File.ReadAllBytes(sPath);
            EXIFTaggedImage tgInPlace = new EXIFTaggedImage(sPath);
            tgInPlace.SetDate(DateTime.Now);
            // Disposing a dirty image that was read from a path writes the edits back into that
            // same file, so its bytes change.
            tgInPlace.Dispose();
            Assert.NotEqual(abBefore, File.ReadAllBytes(sPath));

            EXIFTaggedImage tgSource = Tagged();
            string sClone = Path.Combine(Path.GetDirectoryName(sPath), "clone.jpg");
            // With false, CloneTo writes the file to the new path and returns a new tagged image
            // for it; the source keeps its own FileName and the clone starts clean.
            EXIFTaggedImage tgClone = tgSource.CloneTo(sClone, false);
            Assert.Equal(Fixture("exif.jpg"), tgSource.FileName);
            Assert.Equal(sClone, tgClone.FileName);
            Assert.False(tgClone.Dirty);
            Assert.Equal("Acme Z1", tgClone.Model);
            Assert.True(File.Exists(sClone));
            // a clone drawn in memory is saved whole, and the tagged clone keeps the tags
            string sDrawn = Path.Combine(Path.GetDirectoryName(sPath), "drawn.jpg");
            // With true the clone is drawn from the image in memory and saved whole, and the tags
            // still come along.
            EXIFTaggedImage tgDrawn = tgSource.CloneTo(sDrawn, true);
            Assert.Equal("Acme Z1", tgDrawn.Model);
            using (Bitmap bmp = new Bitmap(sDrawn))
                Assert.Equal(new Size(40, 20), bmp.Size);

            // Assigning through the indexer requires the tag's id to match the index, so an Artist
            // tag stored under Model throws.
            Assert.Throws<EXIFTagException>(() => tgimg[KnownEXIFIDCodes.Model] = EXIFTagBase.Create(KnownEXIFIDCodes.Artist, "x"));
        }

        [Fact]
        public void CreateTags_FromValuesAndStrings()
        {
            Assert.Equal(1, ((EXIFTagNumeric)EXIFTagBase.Create(KnownEXIFIDCodes.Orientation, 3)).Range);
            // a signed int of four bytes reads back negative, from its value and its PropertyItem
            ExifTypeDescriptor tdSigned = ExifTypeDescriptor.GetItemInfo(0x7774, (int)EXIFPropertyTypes.SignedInt, 4);
            EXIFTagNumeric tgSigned = (EXIFTagNumeric)EXIFTagBase.Create(tdSigned, -5);
            Assert.Equal(-5, tgSigned.Value);
            // Round trip: CreatePropertyItem serialises the tag and Create(PropertyItem) parses it
            // back with its sign intact.
            Assert.Equal(-5, ((EXIFTagNumeric)EXIFTagBase.Create(tgSigned.CreatePropertyItem())).Value);
            Assert.IsType<EXIFTagDateTime>(EXIFTagBase.Create(KnownEXIFIDCodes.DateTimeOriginal, DateTime.Now));
            Assert.IsType<EXIFTagRational>(EXIFTagBase.Create(KnownEXIFIDCodes.XResolution, new EXIFRational(300, 1)));
            EXIFTagBase tgWhite = EXIFTagBase.Create(KnownEXIFIDCodes.WhitePoint, new[] { new EXIFRational(1, 2), new EXIFRational(3, 4) });
            // Print on a rational array puts a comma and space after every element, the last one
            // included.
            Assert.Equal("1/2, 3/4, ", tgWhite.Print());
            EXIFTagNumericArray tgSub = (EXIFTagNumericArray)EXIFTagBase.Create(KnownEXIFIDCodes.YCbCrSubSampling, new[] { 2, 1 });
            // Two Shorts serialise little-endian, two bytes each: 2 becomes 2,0 and 1 becomes 1,0.
            Assert.Equal(new byte[] { 2, 0, 1, 0 }, tgSub.CreatePropertyItem().Value);
            // Create checks the value against the descriptor: text for a numeric tag throws, and
            // so does a WhitePoint array shorter than the two given above.
            Assert.Throws<EXIFTagException>(() => EXIFTagBase.Create(KnownEXIFIDCodes.Orientation, "six"));
            Assert.Throws<EXIFTagException>(() => EXIFTagBase.Create(KnownEXIFIDCodes.WhitePoint, new[] { new EXIFRational(1, 2) }));

            // a string gets its NUL, a user comment its character code, an XP tag UTF-16
            PropertyItem piArtist = EXIFTagBase.Create(KnownEXIFIDCodes.Artist, "Me").CreatePropertyItem();
            // Artist is type 2 and its length counts the NUL: two characters plus one gives 3.
            Assert.Equal(new object[] { 0x013B, (short)2, 3 }, new object[] { piArtist.Id, piArtist.Type, piArtist.Len });
            // A user comment starts with an eight-byte character code, ASCII padded with NULs,
            // followed by the text without a terminator.
            Assert.Equal("ASCII\0\0\0hi", Encoding.ASCII.GetString(EXIFTagBase.Create(KnownEXIFIDCodes.UserComment, "hi").CreatePropertyItem().Value));
            // Text outside ASCII switches the character code to UNICODE while the value still
            // reads back unchanged.
            EXIFTagMultiString tgWide = (EXIFTagMultiString)EXIFTagBase.Create(KnownEXIFIDCodes.UserComment, "Grüße");
            Assert.Equal("Grüße", tgWide.Value);
            Assert.StartsWith("UNICODE\0", Encoding.ASCII.GetString(tgWide.CreatePropertyItem().Value));
            // XP tags store the text as UTF-16 little-endian with no terminator.
            Assert.Equal(Encoding.Unicode.GetBytes("Ann"), EXIFTagBase.Create(KnownEXIFIDCodes.XPAuthor, "Ann").CreatePropertyItem().Value);

            EXIFTagNumeric tgNum = (EXIFTagNumeric)EXIFTagBase.Create(KnownEXIFIDCodes.Orientation, 3);
            tgNum.FromString("8");
            Assert.Equal(8, tgNum.Value);
            // Comparison tells how the tag's value stands against the argument: 8 against 9 is
            // Low.
            Assert.Equal(EXIFTagBase.ECompare.Low, tgNum.Comparison(9));
            Assert.True(EXIFTagNumeric.VerifyString("7"));
            // VerifyString accepts a single integer; two numbers fail, and 300, beyond the byte
            // range, fails for the byte class.
            Assert.False(EXIFTagNumeric.VerifyString("7 8"));
            Assert.False(EXIFTagBytes.VerifyString("300"));
            EXIFTagRational tgRat = (EXIFTagRational)EXIFTagBase.Create(KnownEXIFIDCodes.FNumber, new EXIFRational(28, 10));
            tgRat.FromString("4/1");
            // After parsing, 4/1 compares High against 28/10, that is 4 against 2.8.
            Assert.Equal(EXIFTagBase.ECompare.High, tgRat.Comparison(new EXIFRational(28, 10)));

            ExifTypeDescriptor tdRes = ExifTypeDescriptor.GetItemInfo(KnownEXIFIDCodes.XResolution);
            string sText = "72/1";
            object oValue;
            // ValidEntry parses the text by the descriptor's type and hands the parsed value back
            // through the out parameter.
            Assert.True(ExifTypeDescriptor.ValidEntry(tdRes, ref sText, out oValue));
            Assert.Equal(new EXIFRational(72, 1), oValue);
            sText = "72/1 1/2";
            // Two rationals where XResolution takes one are rejected, as is a non-numeric
            // denominator, and failure leaves the out value null.
            Assert.False(ExifTypeDescriptor.ValidEntry(tdRes, ref sText, out oValue));
            sText = "72/x";
            Assert.False(ExifTypeDescriptor.ValidEntry(tdRes, ref sText, out oValue));
            Assert.Null(oValue);
            sText = "640";
            Assert.True(ExifTypeDescriptor.ValidEntry(ExifTypeDescriptor.GetItemInfo(KnownEXIFIDCodes.PixelXDimension), ref sText, out oValue));
            // An integer tag comes back as an int array even for a single number.
            Assert.Equal(new[] { 640 }, oValue);
            sText = "zz";
            Assert.False(ExifTypeDescriptor.ValidEntry(ExifTypeDescriptor.GetItemInfo(KnownEXIFIDCodes.PixelXDimension), ref sText, out oValue));
            sText = "zz";
            // Byte-typed tags take space-separated decimal numbers; letters fail.
            Assert.False(ExifTypeDescriptor.ValidEntry(ExifTypeDescriptor.GetItemInfo(KnownEXIFIDCodes.ExifVersion), ref sText, out oValue));
            Assert.Null(oValue);
            sText = "48 50 51 50";
            Assert.True(ExifTypeDescriptor.ValidEntry(ExifTypeDescriptor.GetItemInfo(KnownEXIFIDCodes.ExifVersion), ref sText, out oValue));
            Assert.Equal(new byte[] { 48, 50, 51, 50 }, oValue);
            sText = "1 2";
            Assert.True(ExifTypeDescriptor.ValidEntry(ExifTypeDescriptor.GetItemInfo(KnownEXIFIDCodes.BitsPerSample), ref sText, out oValue));
            Assert.Equal(new[] { 1, 2 }, oValue);
        }

        [Fact]
        public void TypeDescriptors_LookUpOverrideAndList()
        {
            Assert.Equal(EXIFPropertyTypes.Short, ExifTypeDescriptor.GetItemInfo(KnownEXIFIDCodes.Orientation).Type);
            // Given a byte length, GetItemInfo picks a type that fits it: PixelXDimension with 2
            // bytes is Short, with 8 bytes UnsignedInt.
            Assert.Equal(EXIFPropertyTypes.Short, ExifTypeDescriptor.GetItemInfo(KnownEXIFIDCodes.PixelXDimension, 2).Type);
            Assert.Equal(EXIFPropertyTypes.UnsignedInt, ExifTypeDescriptor.GetItemInfo(KnownEXIFIDCodes.PixelXDimension, 8).Type);

            // An unnamed id gets a dynamic descriptor whose Count is the length over the type
            // size, 4 bytes of 2-byte Shorts giving 2, and whose name comes from the hex id.
            ExifTypeDescriptor tdNew = ExifTypeDescriptor.GetItemInfo(0x7771, (int)EXIFPropertyTypes.Short, 4);
            Assert.Equal(2, tdNew.Count);
            Assert.False(tdNew.IsKnownCode);
            Assert.Equal("Code_0x7771", tdNew.CodeName());
            // OverrideType registers a descriptor for the id, and GetItemInfo then returns that
            // same object.
            ExifTypeDescriptor tdOver = ExifTypeDescriptor.OverrideType((KnownEXIFIDCodes)0x7772, "MyTag", EXIFPropertyTypes.String, 1, EXIFPropertySubType.Normal);
            Assert.Same(tdOver, ExifTypeDescriptor.GetItemInfo((KnownEXIFIDCodes)0x7772));
            // Both calls with a null name throw, for the id just overridden and for a fresh one.
            Assert.Throws<EXIFTagException>(() => ExifTypeDescriptor.OverrideType((KnownEXIFIDCodes)0x7772, null, EXIFPropertyTypes.Short, 1, EXIFPropertySubType.Normal));
            Assert.Throws<EXIFTagException>(() => ExifTypeDescriptor.OverrideType((KnownEXIFIDCodes)0x7773, null, EXIFPropertyTypes.Short, 1, EXIFPropertySubType.Normal));
            // Rename changes the code name; PrintCodeName splits it into words at the capitals.
            tdOver.Rename("MyOwnTag");
            Assert.Equal("My Own Tag", tdOver.PrintCodeName());
            // the default descriptor has no name of its own, and its Undefined type is one byte
            Assert.Equal("Unknown Code", ExifTypeDescriptor.DefaultDescriptor.PrintCodeName());
            Assert.Equal(1, ExifTypeDescriptor.DefaultDescriptor.BaseTypeSize());
            // A descriptor from the parameterless constructor refuses Rename.
            Assert.Throws<EXIFTagException>(() => new ExifTypeDescriptor().Rename("x"));

            // GetTypes returns the registered descriptors sorted by the chosen key, which for
            // CodeName matches a current-culture string sort.
            List<ExifTypeDescriptor> lst = ExifTypeDescriptor.GetTypes(new EXIFTypeSorter(EXIFTypeSorter.ESortKey.CodeName));
            List<string> lstNames = lst.Select(td => td.CodeName()).ToList();
            Assert.Equal(lstNames.OrderBy(s => s, StringComparer.CurrentCulture), lstNames);
            // ShowCodes lists each code as hex id, decimal id and name, one CRLF-terminated line
            // each.
            Assert.Contains("0x0112 (274) Orientation\r\n", ExifTypeDescriptor.ShowCodes());
            // TypeName falls back to Type_ plus the number for values the enum does not name.
            Assert.Equal("Type_99", ExifTypeDescriptor.TypeName((EXIFPropertyTypes)99));

            Type tScalar, tArray;
            // GetBaseTypes yields the element type and its array form: short and short[] for
            // BitsPerSample.
            Assert.True(ExifTypeDescriptor.GetItemInfo(KnownEXIFIDCodes.BitsPerSample).GetBaseTypes(out tScalar, out tArray));
            Assert.Equal(new[] { typeof(short), typeof(short[]) }, new[] { tScalar, tArray });
            // Date tags have a scalar DateTime type and no array type.
            Assert.True(ExifTypeDescriptor.GetItemInfo(KnownEXIFIDCodes.DateTime).GetBaseTypes(out tScalar, out tArray));
            Assert.Equal(typeof(DateTime), tScalar);
            Assert.Null(tArray);
            // a single value gets no array type
            Assert.True(ExifTypeDescriptor.GetItemInfo(KnownEXIFIDCodes.Orientation).GetBaseTypes(out tScalar, out tArray));
            Assert.Null(tArray);
            // IsNumericType accepts array types too and reports their element type.
            Assert.True(ExifTypeDescriptor.IsNumericType(typeof(uint[]), out tScalar));
            Assert.Equal(typeof(uint), tScalar);
            Assert.Equal(4, ExifTypeDescriptor.NumericTypeSize(typeof(int)));
            // NumericTypeSize gives -1 for anything but a scalar numeric type.
            Assert.Equal(-1, ExifTypeDescriptor.NumericTypeSize(typeof(int[])));
        }

        [Fact]
        public void LoadAndScale_ClonesAndThumbnails()
        {
            // The loaded Image keeps its EXIF property items; the caller disposes it.
            using (Image img = EXIFTaggedImage.LoadImageFromFile(Fixture("exif.jpg"), false, false))
            {
                Assert.Equal(new Size(40, 20), img.Size);
                Assert.Contains((int)KnownEXIFIDCodes.Model, img.PropertyIdList);
            }
            // CloneImageFromFile fits the picture into the box keeping its aspect: 40x20 into
            // 20x20 gives 20x10, drawn as 24-bit RGB.
            using (Image img = EXIFTaggedImage.CloneImageFromFile(Fixture("exif.jpg"), new Size(20, 20)))
            {
                Assert.Equal(new Size(20, 10), img.Size);
                Assert.Equal(PixelFormat.Format24bppRgb, img.PixelFormat);
            }
            // With the third argument false the picture is stretched to fill the whole box.
            using (Image img = EXIFTaggedImage.CloneImageFromFile(Fixture("exif.jpg"), new Size(20, 20), false))
                Assert.Equal(new Size(20, 20), img.Size);
            // A missing file surfaces as EXIFTagException from both the loader and the
            // constructor.
            Assert.Throws<EXIFTagException>(() => EXIFTaggedImage.LoadImageFromFile(Fixture("missing.jpg"), false, false));
            Assert.Throws<EXIFTagException>(() => new EXIFTaggedImage(Fixture("missing.jpg")));

            // The constructor's size bounds the thumbnail: 40x20 within 10x10 gives 10x5.
            EXIFTaggedImage tgimg = new EXIFTaggedImage(Fixture("exif.jpg"), new Size(10, 10));
            Assert.Equal(new Size(10, 5), tgimg.CurrentThumbnailSize());
            // CreateThumbnail rebuilds it at a new bound, even one larger than the picture: 30x30
            // gives 30x15.
            tgimg.CreateThumbnail(new Size(30, 30));
            Assert.Equal(new Size(30, 15), tgimg.ThumbNail.Size);
            Assert.True(tgimg.ThumbNail.GetPixel(2, 2).R > 200 && tgimg.ThumbNail.GetPixel(2, 2).G < 80);
        }

        [Fact]
        public void ImageUtilities_ScaleAndPickFormats()
        {
            // The smaller of the two scale factors wins: 400x300 into 200x200 scales by 0.5 to
            // 200x150, and portrait 300x400 gives 150x200.
            Assert.Equal(new Size(200, 150), ImageUtilities.ResizePreserveAspect(new Size(400, 300), new Size(200, 200)));
            Assert.Equal(new Size(150, 200), ImageUtilities.ResizePreserveAspect(new Size(300, 400), new Size(200, 200)));
            // a wide, short target limits by its height
            Assert.Equal(new Size(133, 100), ImageUtilities.ResizePreserveAspect(new Size(400, 300), new Size(400, 100)));
            // Extension lookup ignores case.
            Assert.Equal(ImageFormat.Jpeg, ImageUtilities.GetImageFormatFromExtension(".JPEG"));
            Assert.Equal(ImageFormat.Bmp, ImageUtilities.ImageFormatFromPath("/x/a.bmp"));
            // An unknown extension yields null rather than a default format.
            Assert.Null(ImageUtilities.ImageFormatFromPath("/x/a.xyz"));
            Assert.False(string.IsNullOrEmpty(ImageUtilities.GetTempPath()));
            using (Bitmap bmp = new Bitmap(4, 2, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                    g.Clear(Color.Blue);
                // SafeCloneImage redraws into a new bitmap of the asked format and size; the blue
                // source stays blue in the 8x4 result.
                using (Image img = ImageUtilities.SafeCloneImage(bmp, PixelFormat.Format24bppRgb, new Size(8, 4)))
                {
                    Assert.Equal(new Size(8, 4), img.Size);
                    Assert.Equal(PixelFormat.Format24bppRgb, img.PixelFormat);
                    Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)img).GetPixel(4, 2).ToArgb());
                }
            }
        }

        [Fact]
        public void LuminosityAdjustor_ScalesAndClipsColors()
        {
            // RGB are multiplied by the first factor and alpha by the second, clipped at 255:
            // 100,50,10 times 2 gives 200,100,20, and alpha 200 times 1.5 is 300, clipped to 255.
            LuminosityAdjustor la = new LuminosityAdjustor(2.0f, 1.5f);
            Color clr = la.LuminColor(Color.FromArgb(200, 100, 50, 10));
            Assert.Equal(new[] { 255, 200, 100, 20 }, new int[] { clr.A, clr.R, clr.G, clr.B });
            la.Luminosity = 0.5f;
            la.Transparency = 0.5f;
            // Alpha 255 times 0.5 is 127.5 and comes out as 127, so the fraction is dropped.
            Assert.Equal(Color.FromArgb(127, 50, 25, 5).ToArgb(), la.LuminColor(Color.FromArgb(255, 100, 50, 10)).ToArgb());
            // The setter accepts a negative luminosity; LuminColor then throws ArgumentException.
            la.Luminosity = -1f;
            Assert.Throws<ArgumentException>(() => la.LuminColor(Color.White));
        }

        [Fact]
        public void Rationals_ConvertReduceAndScan()
        {
            EXIFRational rat = new EXIFRational(4, 8);
            Assert.Equal("4/8", rat.ToString());
            // Reduce returns true when it changes the terms, as 4/8 becomes 1/2.
            Assert.True(rat.Reduce());
            Assert.Equal("1/2", rat.ToString());
            Assert.Equal("1/2 (0.5)", rat.Print());
            EXIFRational ratOdd = new EXIFRational(6, 4);
            Assert.False(ratOdd.Reduce());
            // ToByteArray and the byte-array constructors round-trip, keeping a negative
            // numerator; 10/2 read back compares equal to 5/1.
            Assert.Equal(new EXIFRational(-3, 2), new EXIFRational(new EXIFRational(-3, 2).ToByteArray()));
            Assert.Equal(new EXIFRational(5, 1), new EXIFRational(new EXIFRational(10, 2).ToByteArray(), 0));
            Assert.Equal("N/A", new EXIFRational(new byte[4]).ToString());

            EXIFRational ratGot;
            // GetRat trims blanks around the numbers and slash, and a plain integer n reads as
            // n/1.
            Assert.True(ImagingHelper.GetRat(" 3 / 4 ", out ratGot));
            Assert.Equal(new EXIFRational(3, 4), ratGot);
            Assert.True(ImagingHelper.GetRat("7", out ratGot));
            Assert.Equal(new EXIFRational(7, 1), ratGot);
            EXIFRational[] arat;
            // ScanRats returns how many it found; runs of spaces separate items.
            Assert.Equal(2, ImagingHelper.ScanRats("1/2  30/4", out arat));
            Assert.Equal(new[] { new EXIFRational(1, 2), new EXIFRational(30, 4) }, arat);
            // One bad item fails the whole scan: count 0 and an empty array, never a partial
            // result.
            Assert.Equal(0, ImagingHelper.ScanRats("1/2 x", out arat));
            Assert.Empty(arat);
            // integers without a slash count as n/1, in the middle and at the end
            Assert.Equal(3, ImagingHelper.ScanRats("7 1/2 3", out arat));
            Assert.Equal(new[] { new EXIFRational(7, 1), new EXIFRational(1, 2), new EXIFRational(3, 1) }, arat);
        }

        [Fact]
        public void EXIFMonitor_PassesMessagesToItsMonitor()
        {
            List<string> lstSeen = new List<string>();
            FormatableMonitor fm = new FormatableMonitor();
            fm.MonitorMessageEvent += (sMsg, fex) => lstSeen.Add(sMsg ?? "ex:" + fex.Message);
            // With no monitor set, messages are dropped.
            EXIFMonitor.Message("dropped");
            // The monitor is static, so the finally block clears it to keep later tests from
            // reporting into this list.
            EXIFMonitor.Monitor = fm;
            try
            {
                // Creating a dynamic descriptor reports itself through the monitor; 2 bytes of
                // Short gives count 1.
                ExifTypeDescriptor.GetItemInfo(0x7781, (int)EXIFPropertyTypes.Short, 2);
                EXIFMonitor.Message("{0} of {1}", 1, 2);
                // Exceptions reach the handler with a null message, which it turns into the ex:
                // entry.
                EXIFMonitor.Exception(new EXIFTagException("bad tag"));
            }
            finally
            {
                EXIFMonitor.Monitor = null;
            }
            EXIFMonitor.Message("dropped too");
            // Only the three reports made while the monitor was set appear, in order.
            Assert.Equal(new[] { "Create dynamic descriptor 0x7781 of type Short, count 1", "1 of 2", "ex:bad tag" }, lstSeen);
        }
    }
}
