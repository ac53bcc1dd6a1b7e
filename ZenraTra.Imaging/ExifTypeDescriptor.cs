using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

namespace ZenraTra.Imaging
{
	/// <summary>
	/// <code>ExifTypeDescriptor</code> serves as a implied typing/fingerprinting
	/// mechanism for the many and varied objects stored in EXIF metadata.
	/// It captures the internal representation and number of distinctive
	/// items as deducible from information in the EXIF format PDF specs,
	/// and information in sample files.
	/// <para>
	/// The basic thrust is to use a minimum amount of build-in information
	/// to flag the EXIF compliant tags as identified in the EXIF documentation.
	/// The information captured include the internal type and an approximation
	/// of the number of instances. As well there is a flag to denote whether
	/// the descriptor is one that was build into the assembly, or one that
	/// was created by the program via the public construtor(s). In this
	/// case the type and number count was made up as a place holder.
	/// Since EXIF parsing happens in a straightforward manner independently
	/// of this information this shouldn't cause difficulty, but a higher
	/// abstraction layer which works with dynamically typed EXIF items
	/// might be broken by this.
	/// </para>
	/// <para>
	/// Most EXIF tags have scalar values, and some tags have multiple scalar
	/// values (count > 1) within the tag. Other EXIF tags have array values.
	/// Many of the items have known counts, and some counts are listed in
	/// reference documentation as -1 indicating variable number. When a
	/// tag item has a count not declared as a fixed value either in presumed
	/// reference specifications or by applications the type descriptor may
	/// record the count as -1.
	/// </para>
	/// its default behavior is to allow
	/// the program to provide EXIF tagging operations without having
	/// advanced notice of the target file's EXIF tags.
	/// </summary>
	///
	public class ExifTypeDescriptor
	{
		// -------------- statics --------------

		/// <summary>
		/// Default value for structures.
		/// </summary>
		private static ExifTypeDescriptor exifDescDefault = new ExifTypeDescriptor();

		/// <summary>
		/// Table of the known and dynamically created types.
		/// </summary>
		private static EXIFDescriptorTable tblTypes = new EXIFDescriptorTable();

		/// <summary>
		/// Table of the alternate layouts of types.
		/// </summary>
		private static EXIFDescriptorTable tblTypesAlt = new EXIFDescriptorTable();

		/// <summary>
		/// Default value for structures.
		/// </summary>
		public static ExifTypeDescriptor DefaultDescriptor => exifDescDefault;


		/// <summary>
		/// Go find a type for a given EXIF tag/code value. If the
		/// code value cannot be found, a generic representation
		/// is produced and added to the table of types.
		/// </summary>
		/// <param name="ikcd">EXIF tag/code value</param>
		/// <param name="itype">EXIF tag type ID value</param>
		/// <param name="cbValue">EXIF tag raw data bytes</param>
		/// <returns>EXIF tag/code type information</returns>
		public static ExifTypeDescriptor GetItemInfo( int ikcd, int itype, int cbValue )
		{
			// The int code is cast without a range check, so codes absent from KnownEXIFIDCodes
			// still get a descriptor and a table slot.
			KnownEXIFIDCodes kcd = (KnownEXIFIDCodes) ikcd;
            // cbValue also serves as the size hint. The alternate layout is picked only when the
            // total byte count equals its base size, e.g. a ShortOrLong tag with cbValue 2
            // resolves to its Short form.
            ExifTypeDescriptor exdescFound = GetItemInfo(kcd, cbValue);
			// A descriptor is built only when the types table has no entry. When an entry exists,
			// itype is ignored, so a code keeps the layout first recorded for it.
			if ( exdescFound == null )
			{
				EXIFPropertyTypes ept = (EXIFPropertyTypes) itype;
				// Types with no fixed element size give -1 here, and the next line turns that into
				// a count of 1.
				int iBaseSize = BaseTypeSize( ept );
				// This is integer division: Short with cbValue 6 gives count 3, UnsignedRational
				// with cbValue 12 gives 1, and String gives 1 whatever its length.
				int iCount = ( iBaseSize >= 1 ) ? ( cbValue / iBaseSize ) : 1;
				exdescFound = new ExifTypeDescriptor( kcd, ept, iCount );
				// Stored so that the next lookup of this code returns this descriptor instead of
				// building another.
				TypesTable[ kcd ] = exdescFound;
				// A code can be named in the enum yet be missing from the built-in list, so either
				// branch can run.
				bool bEnumCodeDefined = Enum.IsDefined( typeof( KnownEXIFIDCodes ), kcd );
				if ( ! bEnumCodeDefined )
				{
					EXIFMonitor.Message( "Create dynamic descriptor 0x{0:x4} of type {1}, count {2}", ikcd, exdescFound.Type.ToString(), iCount );
				}
				else
				{
					EXIFMonitor.Message( "Create known descriptor ( KnownEXIFIDCodes.{0}, EXIFPropertyTypes.{1} ),", exdescFound.Code.ToString(), exdescFound.Type.ToString() );
				}
			}
			return exdescFound;
		}
		/// <summary>
		/// This is shared static state with no locking. Entries added by GetItemInfo and
		/// OverrideType change what every caller sees.
		/// </summary>
		public static EXIFDescriptorTable TypesTable => tblTypes;

		/// <summary>
		/// Supplementary list of alternate types. Some types are overloaded with 
		/// usage which sometimes flags the alternate type - there is no direct way
		/// to tell both types are permitted other than trying to see which works,
		/// have reference to other EXIF documentation, or smart guesswork.
		/// </summary>
		public static EXIFDescriptorTable AltTypesTable => tblTypesAlt;

		/// <summary>
		/// All static field initialisers have run before this body, and the marker for an
		/// uncomputed base size is a constant, so the BaseTypeSize call below caches a real size.
		/// </summary>
		static ExifTypeDescriptor()
		{
            // ------------ common types populate the type table first --------------
            foreach ( ExifTypeDescriptor exdtCur in BuiltinTypes )
			{
				// The result is discarded; the call only fills the per-instance size cache.
				exdtCur.BaseTypeSize();
				// This is an indexer assignment, so a later built-in entry with the same code
				// replaces an earlier one instead of throwing.
				TypesTable[ exdtCur.Code ] = exdtCur;
				// populate the alt type table only where overriding metadata exists
				EXIFPropertySubType est = exdtCur.Subtype;
				// Only ShortOrLong tags get an alternate entry; every other lookup uses the
				// primary entry alone.
				if ( est == EXIFPropertySubType.ShortOrLong )
				{
					// The alternate is the other of the two layouts. A primary UnsignedInt gets
					// Short, and any other primary, such as the Short RelatedImageWidth, gets
					// UnsignedInt.
					EXIFPropertyTypes ept = ( exdtCur.Type == EXIFPropertyTypes.UnsignedInt ) ? EXIFPropertyTypes.Short : EXIFPropertyTypes.UnsignedInt;
					// Count and subtype are copied, so only the element size differs between the
					// two entries.
					ExifTypeDescriptor exdtAlt = new ExifTypeDescriptor( exdtCur.Code, ept, exdtCur.Count, exdtCur.Subtype );
					AltTypesTable[ exdtAlt.Code ] = exdtAlt;
				}
			}
		}

		/// <summary>
		/// Allow the program to provide a new type name or new type mapping
		/// for any EXIF type descriptor, new or existing. This permits a
		/// program to supply metadata which might extract EXIF tags in a file
		/// which aren't known at compilation time, or permit the overriding of
		/// any know type. This type name is purely for presentational purposes.
		/// When this method is used to overrid an existing type, make sure the
		/// type name exactly matches the enumation value in KnownEXIFIDCodes.
		/// NOTE: were this not an override potentially breaking exiting values,
		/// would be reasonable to use a getter to produce type information.
		/// </summary>
		/// <param name="kcd">EXIF type as enum value.</param>
		/// <param name="sCodeName">Name meaningful to reader.</param>
		/// <param name="ept">Type of the EXIF item</param>
		/// <param name="iCount">Number of items of the type. Required value
		/// when no EXIF data is present, otherwise used as a hint.</param>
		/// <param name="est">Subtype indicating possible variations within the
		/// EXIF type.</param>
		/// <returns></returns>
		public static ExifTypeDescriptor OverrideType( KnownEXIFIDCodes kcd, string sCodeName, EXIFPropertyTypes ept, int iCount, EXIFPropertySubType est )
		{
			// An existing entry may only get a new name or count; its type and subtype must stay
			// as they are.
			ExifTypeDescriptor exdtArg = GetItemInfo( kcd );
			if ( exdtArg != null )
			{
				if ( ept != exdtArg.Type || est != exdtArg.Subtype )
				{
					// A change of type or subtype always throws and is never applied.
					throw new EXIFTagException( "attempt to override type with different data values" );
				}
				// A null name keeps the current one.
				if ( sCodeName == null )
				{
					sCodeName = exdtArg.CodeName();
				}
			}
			else
			{
				// A code with no entry has no name to inherit, so a name must be supplied.
				if ( sCodeName == null )
				{
					throw new EXIFTagException( "attempt to create dynamic new type without code name" );
				}
			}

			// set or override the table entry for this type
			ExifTypeDescriptor exdtNew = new ExifTypeDescriptor( kcd, sCodeName, ept, iCount, est );
			// Replaces any previous table entry and leaves the alternate table untouched. The
			// internal constructor marks the result as an override whether or not the code existed
			// before.
			TypesTable[ exdtNew.Code ] = exdtNew;
			EXIFMonitor.Message( "New/override EXIF tag: '{0}' '{1}'", new object[] { kcd.ToString(), sCodeName } );
			return exdtNew;
		}

		/// <summary>
		/// Retrieve EXIF type information for an established type.
		/// </summary>
		/// <param name="kcd">Discriminator constant</param>
		/// <returns>EXIF type descriptor when found</returns>
		public static ExifTypeDescriptor GetItemInfo( KnownEXIFIDCodes kcd )
		{
			if ( !TypesTable.ContainsKey( kcd ) )
			{
				// Null, not an exception, signals an unknown code, so callers must check for it.
				return null;
			}
			return TypesTable[ kcd ];
		}

		/// <summary>
		/// Overload to hint how many bytes apply to the type. This is used for
		/// element types where a multiplicity of size values are applicable
		/// depending on the application or file created. Some type records
		/// have their ept set to one layout type, but the alternative layouts
		/// are stored in the alt types table.
		/// </summary>
		/// <param name="kcd">EXIF type discriminator constant</param>
		/// <param name="cbTypeSizeHint">Size of the element being used</param>
		/// <returns>EXIF type information</returns>
		public static ExifTypeDescriptor GetItemInfo( KnownEXIFIDCodes kcd, int cbTypeSizeHint )
		{
			ExifTypeDescriptor exdescExact = GetItemInfo( kcd );
			// With no entry, or with a hint below 1, the primary entry (or null) is returned
			// unchanged.
			if ( exdescExact != null && cbTypeSizeHint >= 1 )
			{
				int iBase = exdescExact.BaseTypeSize();
				// A size mismatch alone does not switch layouts; the alternate must exist and
				// match the hint exactly. For example, PixelXDimension is UnsignedInt (size 4):
				// hint 2 returns the Short alternate, while hint 8 keeps the primary.
				if ( iBase != cbTypeSizeHint && AltTypesTable.ContainsKey( kcd ) )
				{
					ExifTypeDescriptor exdescAlt = AltTypesTable[ kcd ];
					int iBaseAlt = exdescAlt.BaseTypeSize();
					if ( cbTypeSizeHint == iBaseAlt )
					{
						exdescExact = exdescAlt;
					}
				}
			}
			return exdescExact;
		}
		/// <summary>
		/// Support C# numeric types built into the class library used by
		/// user tags. EXIF tags using numeric types should know these
		/// things and can look up the information as a convenience.
		/// Note that there are many numeric types - the following
		/// are the ones used by the EXIF tags.
		/// </summary>
		protected static NumericType[] aNumrTypes = new NumericType[]  
		{
			new NumericType( EXIFPropertyTypes.Short, typeof( System.Int16 ), typeof( Int16[] ), 2 ),
			new NumericType( EXIFPropertyTypes.SignedByte, typeof( System.SByte ), typeof( SByte[] ), 1 ),
			new NumericType( EXIFPropertyTypes.SignedChar, typeof( System.Char ), typeof( Char[] ), 1 ),
			new NumericType( EXIFPropertyTypes.SignedInt, typeof( System.Int32 ), typeof( Int32[] ), 4 ),
			new NumericType( EXIFPropertyTypes.UnsignedByte, typeof( System.Byte ), typeof( Byte[] ), 1 ),
			new NumericType( EXIFPropertyTypes.UnsignedInt, typeof( System.UInt32 ), typeof( UInt32[] ), 4 )
        };
        /// <summary>
        /// Returns the shared array itself, so writing an element changes lookups for every caller.
        /// </summary>
        public static NumericType[] NumericTypes => aNumrTypes;

		/// <summary>
		/// Go find whether the object is one of the target numeric
		/// types, and what its array counterpart is.
		/// </summary>
		/// <param name="t">Input type being tested</param>
		/// <param name="tAlt">Altertive array type if any.</param>
		/// <returns></returns>
		public static bool IsNumericType( Type t, out Type tAlt )
		{
			// Cleared first so that a false return always leaves tAlt null.
			tAlt = null;
			foreach ( NumericType ntCur in NumericTypes )
			{
				// Works in both directions: a scalar type yields its array type and an array type
				// yields its scalar. EXIFRational and String are not in the table, so they return
				// false.
				if ( ntCur.tNumr == t )
				{
					tAlt = ntCur.tArray;
				}
				else if ( t.IsArray )
				{
					if ( ntCur.tArray == t )
					{
						tAlt = ntCur.tNumr;
					}
				}

				// The first match wins; each type appears only once in the table.
				if ( tAlt != null )
					break;
			}
			return tAlt != null;
		}
		/// <summary>
		/// Return size in bytes of the supported numeric types.
		/// </summary>
		/// <param name="t">Type to look up</param>
		/// <returns>Size if known, -1 if not</returns>
		public static int NumericTypeSize( Type t )
		{
			// Only scalar types are matched, so an array type such as Int16[] returns -1.
			int iFound = -1;
			foreach ( NumericType ntCur in NumericTypes )
			{
				if ( ntCur.tNumr == t )
				{
					iFound = ntCur.iUnitSize;
					break;
				}
			}
			return iFound;
		}

		/// <summary>
		/// Supply the EXIF data types known to this application.
		/// This list is intially from this application's EXIF
		/// interpreter which is relatively complete, but not
		/// exhaustive.
		/// </summary>
		private static ExifTypeDescriptor[] BuiltinTypes
		{
			// Builds fresh instances on every read; only the static constructor reads it.
			get
			{
				// Entries without a count default to 1, and -1 marks a variable number of values.
				ExifTypeDescriptor[] aexdt = new ExifTypeDescriptor[] 
				{
					new ExifTypeDescriptor( KnownEXIFIDCodes.ApertureValue, EXIFPropertyTypes.UnsignedRational ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.Artist, EXIFPropertyTypes.String ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.BitsPerSample, EXIFPropertyTypes.Short, 3 ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.BrightnessValue, EXIFPropertyTypes.SignedRational ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.CFAPattern, EXIFPropertyTypes.Undefined ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ChrominanceTable, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ColorSpace, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ComponentsConfiguration, EXIFPropertyTypes.Undefined ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.CompressedBitsPerPixel, EXIFPropertyTypes.UnsignedRational ),
                    new ExifTypeDescriptor( KnownEXIFIDCodes.Compression, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.Contrast, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.Copyright, EXIFPropertyTypes.String ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.CustomRendered, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.DateTime, EXIFPropertyTypes.String, -1,
						EXIFPropertySubType.StringDate ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.DateTimeDigitized, EXIFPropertyTypes.String, -1,
						EXIFPropertySubType.StringDate ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.DateTimeOriginal, EXIFPropertyTypes.String, -1,
						EXIFPropertySubType.StringDate ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.DeviceSettingDescription, EXIFPropertyTypes.Undefined ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.DigitalZoomRatio, EXIFPropertyTypes.UnsignedRational ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ExifVersion, EXIFPropertyTypes.Undefined ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ExposureBiasValue, EXIFPropertyTypes.SignedRational ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ExposureIndex, EXIFPropertyTypes.UnsignedRational ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ExposureMode, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ExposureProgram, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ExposureTime, EXIFPropertyTypes.UnsignedRational ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.FileSource, EXIFPropertyTypes.Undefined ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.Flash, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.FlashEnergy, EXIFPropertyTypes.UnsignedRational ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.FlashPixVersion, EXIFPropertyTypes.Undefined ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.FNumber, EXIFPropertyTypes.UnsignedRational ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.FocalLength, EXIFPropertyTypes.UnsignedRational ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.FocalLengthIn35mmFilm, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.FocalPlaneResolutionUnit, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.FocalPlaneXResolution, EXIFPropertyTypes.UnsignedRational ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.FocalPlaneYResolution, EXIFPropertyTypes.UnsignedRational ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.GainControl, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ImageDescription, EXIFPropertyTypes.String ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ImageHeight, EXIFPropertyTypes.Short ), 
					new ExifTypeDescriptor( KnownEXIFIDCodes.ImageUniqueID, EXIFPropertyTypes.String ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ISOSpeedRatings, EXIFPropertyTypes.Short, -1 ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.JpegIFByteCount, EXIFPropertyTypes.UnsignedInt ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.JpegIFOffset, EXIFPropertyTypes.UnsignedInt ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.LightSource, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.LuminanceTable, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.MakerNote, EXIFPropertyTypes.Undefined, -1,
						EXIFPropertySubType.StringAllowed ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.Manufacturer, EXIFPropertyTypes.String ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.MaxApertureValue, EXIFPropertyTypes.UnsignedRational ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.MeteringMode, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.Model, EXIFPropertyTypes.String ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.OECF, EXIFPropertyTypes.Undefined ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.Orientation, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.PhotometricInterpretation, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.PixelXDimension, EXIFPropertyTypes.UnsignedInt, 1,
						EXIFPropertySubType.ShortOrLong ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.PixelYDimension, EXIFPropertyTypes.UnsignedInt, 1,
						EXIFPropertySubType.ShortOrLong ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.PlanarConfiguration, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.PrimaryChromaticities, EXIFPropertyTypes.UnsignedRational, 6 ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ReferenceBlackWhite, EXIFPropertyTypes.UnsignedRational, 6 ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.RelatedImageFileFormat, EXIFPropertyTypes.String ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.RelatedImageWidth, EXIFPropertyTypes.Short, 1, 
						EXIFPropertySubType.ShortOrLong ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.RelatedSoundFile, EXIFPropertyTypes.String ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ResolutionUnit, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.SamplesPerPixel, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.Saturation, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.SceneCaptureType, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.SceneType, EXIFPropertyTypes.Undefined, -1,
						EXIFPropertySubType.StringAllowed ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.SensingMethod, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.Sharpness, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ShutterSpeedValue, EXIFPropertyTypes.SignedRational ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.Software, EXIFPropertyTypes.String ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.SpatialFrequencyResponse, EXIFPropertyTypes.Undefined ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.SpectralSensitivity, EXIFPropertyTypes.String ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.SubjectDistance, EXIFPropertyTypes.UnsignedRational ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.SubjectDistanceRange, EXIFPropertyTypes.Short ),
                    new ExifTypeDescriptor( KnownEXIFIDCodes.SubjectLocation, EXIFPropertyTypes.Short ),
                    new ExifTypeDescriptor( KnownEXIFIDCodes.SubsecTime, EXIFPropertyTypes.String ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.SubsecTimeDigitized, EXIFPropertyTypes.String ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.SubsecTimeOriginal, EXIFPropertyTypes.String ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ThumbnailCompression, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ThumbnailData, EXIFPropertyTypes.Undefined ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ThumbnailResolutionUnit, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ThumbnailResolutionX, EXIFPropertyTypes.UnsignedRational ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ThumbnailResolutionY, EXIFPropertyTypes.UnsignedRational ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.ThumbnailYCbCrPositioning, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.UserComment, EXIFPropertyTypes.Undefined, -1,
						EXIFPropertySubType.MultiByteString ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.WhiteBalance, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.WhitePoint, EXIFPropertyTypes.UnsignedRational, 2 ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.XResolution, EXIFPropertyTypes.UnsignedRational ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.XPAuthor, EXIFPropertyTypes.UnsignedByte, -1,
						EXIFPropertySubType.UnicodeString ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.XPComment, EXIFPropertyTypes.UnsignedByte, -1,
						EXIFPropertySubType.UnicodeString ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.XPKeywords, EXIFPropertyTypes.UnsignedByte, -1,
						EXIFPropertySubType.UnicodeString ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.XPSubject, EXIFPropertyTypes.UnsignedByte, -1,
						EXIFPropertySubType.UnicodeString ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.XPTitle, EXIFPropertyTypes.UnsignedByte, -1,
						EXIFPropertySubType.UnicodeString ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.YCbCrCoefficients, EXIFPropertyTypes.UnsignedRational, 3 ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.YCbCrPositioning, EXIFPropertyTypes.Short ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.YCbCrSubSampling, EXIFPropertyTypes.Short, 2 ),
					new ExifTypeDescriptor( KnownEXIFIDCodes.YResolution, EXIFPropertyTypes.UnsignedRational )
				};
				return aexdt;
			}
		}

		/// <summary>
		/// Get a sorted list of types out of the type table. Do this so that callers
		/// don't need to know about the implementation of the type table; it might
		/// be sorted at build time, cached, whatever.
		/// </summary>
		/// <returns>List of the available types</returns>
		public static List<ExifTypeDescriptor> GetTypes( EXIFTypeSorter extsrt )
		{
			List<ExifTypeDescriptor> lExt = new List<ExifTypeDescriptor>();
			foreach ( ExifTypeDescriptor extCur in TypesTable.Values )
			{
				lExt.Add( extCur );
			}
			if ( extsrt != null )
			{
				lExt.Sort( extsrt );
			}
			return lExt;
		}

		// --------------- instance cnames ---------------

		/// <summary>
		/// EXIF tag name/code retrievable for the known EXIF
		/// tags in the enumerator list.
		/// </summary>
		public KnownEXIFIDCodes Code => kcd;
        /// <summary>
        /// EXIF type of the presumed type. For common tags, these were
        /// determined from inspection of a few sample photos.
        /// </summary>
        public EXIFPropertyTypes Type => ept;
        /// <summary>
        /// Subtype can be specified beyond basic type. This can be used to
        /// add a create-your-own name to an EXIF tag type. This can also
        /// be used to provide formatting assistance for certain tags such as
        /// whether the tag should be parsed as a string or as raw bytes.
        /// </summary>
        public EXIFPropertySubType Subtype => est;
        /// <summary>
        /// The presumed number of items of the presumed type in the EXIF tag.
        /// This is not required for known EXIF tags, but is used as a hint
        /// for image metadata with unknown EXIF tags. Many of the available
        /// type values in EXIFPropertyTypes have no fixed maximum number of
        /// items, thus -1 is used when the tag is observed to come in multiple
        /// values, but the number of those values is undetermined.
        /// </summary>
        public int Count  => iCount;
        /// <summary>
        /// Whether this type descriptor has overriden built-in values. True when a
        /// build in type was redeclared by the program. This would not usually be
        /// used except as an intentional override. False if this is built-in or
        /// was created dynamically
        /// </summary>
        public bool Override => bOverride;
        /// <summary>
        /// EXIF tag code this descriptor applies to.
        /// </summary>
        private KnownEXIFIDCodes kcd;
        /// <summary>
        /// Subtype of the given EXIF property.
        /// </summary>
        private EXIFPropertySubType est;
        /// <summary>
        /// Type of the given EXIF property, that known for the given type. -1
        /// indicates a number of items greater than 1, when the tag type is
        /// not large enough to hold more than one item, not an array, when the
        /// type is fixed, or undetermined, when the type has no fixed maximum
        /// size.
        /// </summary>
        private EXIFPropertyTypes ept = EXIFPropertyTypes.Undefined;
		/// <summary>
		/// Count of items of the presumed type, an estimate. For predefined
		/// tag items this may be always or often be exact, -1 indicating
		/// array of variable length, or greater than one value of a type which
		/// is not sized to a multiple of its base value.
		/// </summary>
		private int iCount = -1;
		/// <summary>
		/// This can be used to add a create-your-own name to an EXIF tag type.
		/// The name is meaningful in this application only, to tell the user
		/// what this item is, in a human-readable form. An attempt is made
		/// to set this test from the codes enumeration, which infers a type
		/// name if not otherwise provided.
		/// </summary>
		private string sCodeName;
		/// <summary>
		/// Marker for a base type size not yet computed. A constant, so it holds already for the
		/// default descriptor that the static initialisers build before this line.
		/// </summary>
		private const int iBaseTypeSizeUninitialized = int.MinValue;
		/// <summary>
		/// Cached size in bytes of this type's basic value.
		/// </summary>
		private int iBaseTypeSize = iBaseTypeSizeUninitialized;
		/// <summary>
		/// Computed cached value of this type's basic value size in bytes.
		/// Since this is tabular the values are initially cached to avoid
		/// needing to look them up each time.
		/// Note that in most cases when the type's not one of the parsable
		/// numeric may not really be a fixed size, rather be named arbitrarily.
		/// This member accessor is provided so that calling code can get
		/// some notion of element memory size.
		/// </summary>
		public int BaseTypeSize()
		{
			// int.MinValue marks "not computed" because -1 is itself a valid result meaning "no
			// fixed size".
			if ( iBaseTypeSize == iBaseTypeSizeUninitialized )
			{
				// Computed once from ept. That holds because ept is assigned only in the
				// constructors.
				iBaseTypeSize = BaseTypeSize( ept );
			}
			return iBaseTypeSize;
		}

		/// <summary>
		/// Return the scalar and array types generally compatible with the
		/// type and size characteristics of this EXIF property. For specific
		/// properties the caller is advised to apply knowledge of this type.
		/// Floats and doubles aren't included as they're not recognized
		/// EXIF types and the cameras/programs which used them are one
		/// of a kind software only products.
		/// </summary>
		/// <param name="tScalar">Base scalar type, eg: int, char,
		/// EXIFRational, uint</param>
		/// <param name="tArray">Corresponding array type, when
		/// count indicates potentially multiple items</param>
		/// <returns>True to indicate a supported type, false otherwise,
		/// where false means the caller needs to take full responsibility
		/// to interpret this EXIF tag</returns>
		public bool GetBaseTypes( out Type tScalar, out Type tArray )
		{
			// Both outputs are cleared so that a false return leaves them null.
			tArray = tScalar = null;
			// A count above 1, or -1 for a variable number, offers an array type. A single value
			// (count 1) or a count of 0 yields a null tArray.
			bool bArray = ( Count > 1 || Count == -1 );
			EXIFPropertyTypes ept = Type;
			// A multibyte string stored as Undefined is reported as a string, not as bytes.
			if ( ept == EXIFPropertyTypes.Undefined && Subtype == EXIFPropertySubType.MultiByteString )
			{
				ept = EXIFPropertyTypes.String;
			}
			switch ( ept )
			{
				case EXIFPropertyTypes.Short:
					tScalar = typeof( System.Int16 );
					tArray = typeof( Int16[] );
					break;
				case EXIFPropertyTypes.SignedByte:
					tScalar = typeof( System.SByte );
					tArray = typeof( SByte[] );
					break;
				case EXIFPropertyTypes.UnsignedByte: // Both unsigned and undeclared are mapped to unsigned, hence byte.
				case EXIFPropertyTypes.Undefined:
					tScalar = typeof( System.Byte );
					tArray = typeof( Byte[] );
					break;
				case EXIFPropertyTypes.SignedChar:
					tScalar = typeof( System.Char );
					tArray = typeof( Char[] );
					break;
				case EXIFPropertyTypes.UnsignedRational:
				case EXIFPropertyTypes.SignedRational:
					tScalar = typeof( EXIFRational );
					tArray = typeof( EXIFRational[] );
					break;
				case EXIFPropertyTypes.UnsignedInt:
					tScalar = typeof( System.UInt32 );
					tArray = typeof( UInt32[] );
					break;
				case EXIFPropertyTypes.SignedInt:
					tScalar = typeof( System.Int32 );
					tArray = typeof( Int32[] );
					break;
				case EXIFPropertyTypes.String:
					// Date-subtyped strings map to DateTime. Strings never get an array type,
					// since tArray stays null for them.
					tScalar = ( Subtype == EXIFPropertySubType.StringDate ) ? typeof( System.DateTime ) : typeof( System.String );
					break;
                default:
                    break;
			}
			// This also drops the array type for unsupported types, so tArray is never set without
			// tScalar.
			if ( tScalar == null || bArray == false )
			{
				tArray = null;
			}
			// Returns false for any type not in the switch, such as a value cast from an
			// unrecognised type ID.
			return tScalar != null;
		}

		/// <summary>
		/// An overload to access the element Type and compute the base size.
		/// </summary>
		/// <param name="ept">EXIF property type</param>
		/// <returns>Size in bytes of one element of the base type.</returns>
		public static int BaseTypeSize( EXIFPropertyTypes ept )
		{
			// Returns -1 for String and for any type not listed, meaning no fixed element size.
			int iSize = -1;
			switch ( ept )
			{
				case EXIFPropertyTypes.Short:
					iSize = 2;
					break;
				case EXIFPropertyTypes.UnsignedByte:
				case EXIFPropertyTypes.SignedByte:
				case EXIFPropertyTypes.Undefined:
				case EXIFPropertyTypes.SignedChar:
					iSize = 1;
					break;
				case EXIFPropertyTypes.UnsignedRational:
				case EXIFPropertyTypes.SignedRational:
					iSize = EXIFRational.SizeInBytes;
					break;
				case EXIFPropertyTypes.UnsignedInt:
				case EXIFPropertyTypes.SignedInt:
					iSize = 4;
					break;
                default:
					break;
			}
			return iSize;
		}
		/// <summary>
		/// Build-in type are fixed from here. User-defined types would need to
		/// be dynamically loaded from a persistence source; for future installments
		/// it appears this could include some form of standoff or library.
		/// Types can be added at runtime, but there's no method available to eore
		/// them. The user selects entries from this list, and the UI assists
		/// in picking the correct type for the tag being deal with.
		/// </summary>
		public ExifTypeDescriptor( KnownEXIFIDCodes kcd, EXIFPropertyTypes ept, int iCount )
		{
			// The name comes from the enum, or is made up as Code_0x... for undefined codes, so it
			// is never null here.
			this.kcd = kcd;
			this.ept = ept;
			this.iCount = iCount;
			this.sCodeName = CodeName( kcd );
		}
		public ExifTypeDescriptor( KnownEXIFIDCodes kcd, EXIFPropertyTypes ept, int iCount, EXIFPropertySubType est ) :
			this( kcd, ept, iCount )
		{
			// Runs after the chained constructor, so the name is already set.
			this.est = est;
		}

		/// <summary>
		/// Leaves the default code value, type Undefined, count -1 and a null name. Rename throws
		/// for such a descriptor.
		/// </summary>
		public ExifTypeDescriptor()
		{
		}
		public ExifTypeDescriptor( KnownEXIFIDCodes kcd, EXIFPropertyTypes ept ) :
			this( kcd, ept, 1 )
		{
		}

		public ExifTypeDescriptor( int ikcd, EXIFPropertyTypes ept, int iCount )
		{
			// Unlike the other constructors, this one throws for an undefined code. The name stays
			// null, so Rename also throws for these descriptors.
			if ( Enum.IsDefined( typeof( KnownEXIFIDCodes ), ikcd ) == false )
			{
				throw new EXIFTagException( "attempt to create EXIF type descriptor for unknown EXIF type" );
			}
			kcd = (KnownEXIFIDCodes) ikcd;
			this.ept = ept;
			this.iCount = iCount;
		}

		/// <summary>
		/// While this is an internal overload to rename the type, it ought to be
		/// both more comprehensive and permit for reinitialization of a type
		/// which has been hydrated, and where recreation rather than write access
		/// or in-place updates to the type has been chosen.
		/// </summary>
		/// <param name="sCodeName"></param>
		internal ExifTypeDescriptor( KnownEXIFIDCodes kcd, string sCodeName, EXIFPropertyTypes ept, int iCount,
			EXIFPropertySubType est ) : this( kcd, ept, iCount, est )
		{
			// Overwrites the enum-derived name that the chained constructor set.
			this.sCodeName = sCodeName;
			bOverride = true;
		}
		private bool bOverride = false;

		/// <summary>
		/// Check whether this instance corresponds to a known
		/// value or not.
		/// </summary>
		public bool IsKnownCode => Enum.IsDefined( typeof( KnownEXIFIDCodes ), kcd );

		/// <summary>
		/// Overloaded code to get the code name for a known
		/// or not-known observed enum value. This has an argument that allowes a caller
		/// to indicate whether it's okay to make up a plausible name for remaining unknown
		/// codes, or whether retrieval of unknown tag names should fail, permitting some
		/// other error handling process to fill them in.
		/// </summary>
		/// <param name="kcd">Code value in original uint space, further typed</param>
		/// <param name="bSupplyDefault">Name an unrecognized tag based on its numeric value</param>
		/// <returns>Non-null for recognized values and bSupplyDefault == true</returns>
		public static string CodeName( KnownEXIFIDCodes kcd, bool bSupplyDefault )
		{
			string sName = null;
			// Defined codes always get their enum name; bSupplyDefault matters only for undefined
			// codes.
			if ( Enum.IsDefined( typeof( KnownEXIFIDCodes ), kcd ) )
			{
				sName = Enum.GetName( typeof( KnownEXIFIDCodes ), kcd );
			}
			else if ( bSupplyDefault )
			{
				// Lowercase hex, padded to at least four digits: the value 4660 gives
				// "Code_0x1234".
				sName = string.Format( "Code_0x{0:x4}", (int) kcd );
			}
			return sName;
		}
		public static string CodeName( KnownEXIFIDCodes kcd )
		{
			return CodeName( kcd, true );
		}
		public string CodeName()
		{
			return this.sCodeName;
		}
		public string PrintCodeName()
		{
			// Every uppercase letter after the first gets a space before it, so runs of capitals
			// split letter by letter. "ExifVersion" becomes "Exif Version" and "FNumber" becomes
			// "F Number".
			// A descriptor built without a name prints the name made up from its code.
			string sCodeName = this.CodeName() ?? CodeName( this.kcd );
			StringBuilder sb = new StringBuilder();
			// scan the CodeName for lower to upper transitions and insert
			// a space at those points for readability
			foreach ( char cCur in sCodeName )
			{
				if ( sb.Length > 0 && char.IsUpper( cCur ) )
				{
					sb.Append( ' ' );
				}
				sb.Append( cCur );
			}
			return sb.ToString();
		}
		public void Rename( string sCodeNameNew )
		{
			// Only a descriptor that already has a name can be renamed. Those built by the
			// parameterless or int-code constructors cannot.
			if ( sCodeName == null )
			{
				throw new EXIFTagException( "invalid attempt to rename EXIF property type" );
			}
			EXIFMonitor.Message( "EXIF tag: renamed '{0}' '{1}'", new object[] { sCodeName, sCodeNameNew } );
			sCodeName = sCodeNameNew;
			// Any rename, even to the same name, marks the descriptor as an override.
			bOverride = true;
		}

		/// <summary>
		/// Overloaded version to control whether unknown types are converted
		/// into plausible names and returned, or whether the caller is informed
		/// that it should instead locate them using some other method.
		/// </summary>
		/// <param name="ept">Known EXIFPropertyType value</param>
		/// <param name="bSupplyDefault">Control whether to make up a name or not</param>
		/// <returns>Value beginning Type_ if unknown and bSupplyDefault == true,
		/// otherwise the type name is a string sans the prefix just mentioned.</returns>
		public static string TypeName( EXIFPropertyTypes ept )
		{
			// Undefined values become "Type_" plus the decimal value, e.g. 99 gives "Type_99".
			return TypeName( ept, true );
		}
		public static string TypeName( EXIFPropertyTypes ept, bool bSupplyDefault )
		{
			string sName = null;
			if ( Enum.IsDefined( typeof( EXIFPropertyTypes ), ept ) )
			{
				sName = Enum.GetName( typeof( EXIFPropertyTypes ), ept );
			}
			else if ( bSupplyDefault )
			{
				sName = string.Format( "Type_{0}", (int) ept );
			}
			return sName;
		}
		public string TypeName()
		{
			return TypeName( this.ept );
		}
		/// <summary>
		/// Never returns null: undefined subtypes get "Subtype_" plus the decimal value.
		/// </summary>
		public static string SubtypeName( EXIFPropertySubType  est )
		{
			string sName = null;
			if ( Enum.IsDefined( typeof( EXIFPropertySubType ), est ) )
			{
				sName = Enum.GetName( typeof( EXIFPropertySubType ), est );
			}
			else
			{
				sName = string.Format( "Subtype_{0}", (int) est );
			}
			return sName;
		}
		public string SubtypeName()
		{
			return SubtypeName( this.Subtype );
		}
		/// <summary>
		/// Print a word about the EXIFTypeDescriptor for now; the word's probably about
		/// the enumeration this structure represents. Be a bit more complop later.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// This is also the sort key for ESortKey.General in EXIFTypeSorter, so changing the
			// format changes that ordering.
			return string.Format( "EXIF Tag: {0}, {1} ({2},{3})", this.CodeName(), this.TypeName(), this.SubtypeName(), this.Count );
		}
		/// <summary>
		/// Callers can request whether a property is stringlike. This is partially
		/// done because some italic strings are actually serialized dates and other
		/// similarly "true strings" are really unicode strings, etc.
		/// </summary>
		public bool StringAllowed
		{
			get
			{
				// True for the String type and for the three string-like subtypes whatever the
				// stored type. Undefined and UnsignedByte tags rely on the subtype test.
				return ept == EXIFPropertyTypes.String || est == EXIFPropertySubType.StringAllowed ||
					est == EXIFPropertySubType.MultiByteString || est == EXIFPropertySubType.UnicodeString;
			}
		}

		/// <summary>
		/// Check whether a string can be converted into a date.
		/// </summary>
		/// <param name="s">Text to convert.</param>
		/// <param name="dt">Converted date, or the void date on failure.</param>
		/// <returns>True when the text holds a valid date.</returns>
		public static bool ValidDate( string s, out DateTime dt )
		{
			bool bRet = false;
			// Set before parsing so that a failed parse still leaves a defined value in dt.
			dt = EXIFTagBase.DateVoid;
			try
			{
				// Parsing follows the current culture, so the same text can pass on one machine
				// and fail on another.
				dt = Convert.ToDateTime( s );
				bRet = true;
			}
			catch
			{
				// Any exception counts as an invalid date.
				bRet = false;
			}
			return bRet;
		}
		/// <summary>
		/// This is a simplistic implemenatation of producing possible items
		/// capable of being indexed into an EXIF tag. After clean it seems
		/// there's much ifs but not many cases where they could result
		/// in actual serialized entries mapping precisely. Hence cases and
		/// handling of cases which don't do much.
		/// </summary>
		/// <param name="extd"></param>
		/// <param name="sText"></param>
		/// <param name="oValue"></param>
		/// <returns></returns>
		public static bool ValidEntry( ExifTypeDescriptor extd, ref string sText, out Object oValue )
		{
			// Empty input is a valid entry meaning "no value": the text is set to null and the
			// result is true.
			if ( sText == null || sText.Length == 0 )
			{
				sText = null;
				oValue = null;
				return true;
			}
			bool bSuccess = false;
			oValue = null;
			try
			{
				// Set by cases that fall back to parsing the text as an integer array after the
				// switch.
				bool bIntArray = false;
				switch ( extd.Type )
				{
					case EXIFPropertyTypes.String:
						if ( extd.Subtype == EXIFPropertySubType.StringDate )
						{
							DateTime dt;
							bSuccess = ValidDate( sText, out dt );
							if ( bSuccess )
							{
								// The caller's text is replaced with the date's default
								// formatting, so the stored text is the normalised form.
								sText = dt.ToString();
								oValue = dt;
							}
						}
						else
						{
							bSuccess = true;
							oValue = sText;
						}
						break;
					case EXIFPropertyTypes.Short:
						try
						{
							int[] ai = EXIFTagBase.StringToIntArray( sText, false );
							if ( ai.Length == 0 )
								throw new EXIFTagException( "numeric string entry invalid" );
							if ( ai.Length == 1 )
							{
								// A single value is boxed as int and several as int[], so callers
								// must handle both.
								oValue = ai[ 0 ];
							}
							else
							{
								oValue = ai;
							}
							// The caller's text is replaced with the printed array form.
							sText = EXIFTagBase.PrintArray( ai, false );
							bSuccess = true;
						}
						catch { }
						break;
					case EXIFPropertyTypes.UnsignedRational:
					case EXIFPropertyTypes.SignedRational:
						EXIFRational[] aerTry;
						// A result of zero or less means nothing was scanned, and the entry is
						// rejected.
						int iScanned = ImagingHelper.ScanRats( sText, out aerTry );
						if ( iScanned <= 0 )
						{
							break;
						}
						// Only a count of exactly 1 is enforced. Any other count, fixed or -1,
						// accepts any positive number of rationals.
						if ( extd.Count == 1 )
						{
							if ( !( bSuccess = ( iScanned == 1 ) ) )
							{
								break;
							}
							EXIFRational er = new EXIFRational( aerTry[ 0 ] );
							oValue = er;
						}
						else
						{
							if ( !( bSuccess = ( iScanned > 0 ) ) )
							{
								break;
							}
							oValue = aerTry;
						}
						break;
					case EXIFPropertyTypes.Undefined:
						// String-like Undefined tags keep the raw text; date checking is left to
						// the caller.
						if ( extd.StringAllowed )
						{
							bSuccess = true; // caller can also do date validation for EXIF properties which specify it.
							oValue = sText;
						}
						else
						{
							try
							{
								byte[] ab = EXIFTagBase.StringToNumericArray<byte>( sText );
								// Bad text gives an empty array rather than throwing, so that is a failure too.
								if ( bSuccess = ab.Length > 0 )
								{
									oValue = ab;
								}
							}
							catch
							{
								oValue = null;
								bSuccess = false;
							}
							// When byte parsing fails, the same text is retried as an integer
							// array below.
							bIntArray = !bSuccess;
						}
						break;
                    case EXIFPropertyTypes.UnsignedByte:
                        if(extd.Subtype == EXIFPropertySubType.UnicodeString)
                        {
                            bSuccess = true;
                            oValue = sText;
                        }
                        else
                        {
                            // Plain UnsignedByte values take the integer-array path, not the byte
                            // parser.
                            bIntArray = true;
                        }
                        break;
                    default:
						// UnsignedInt, SignedInt, SignedByte, SignedChar and unknown types all
						// take the integer-array path.
						bIntArray = true;
						break;
				}
				if ( bIntArray )
				{
					int[] ai2 = EXIFTagBase.StringToIntArray( sText, false );
					// An empty array means failure, and oValue keeps its earlier value, which is
					// null on every path that reaches here.
					if ( bSuccess =  ai2.Length > 0 )
					{
						oValue = ai2;
					}
				}
			}
			catch
			{
				// Any exception from a parser rejects the entry and clears the value.
				bSuccess = false;
				oValue = null;
			}
			return bSuccess;
		}
		/// <summary>
		/// List every known EXIF code with its hexadecimal and decimal value
		/// and its name, one per line.
		/// </summary>
		/// <returns>Text listing of the known codes.</returns>
		public static string ShowCodes()
		{
			StringBuilder sb = new StringBuilder();
			// Values come back in ascending numeric order, not declaration order.
			Array aValues = Enum.GetValues( typeof( KnownEXIFIDCodes ) );
			foreach ( object oCur in aValues )
			{
				KnownEXIFIDCodes kcd = (KnownEXIFIDCodes)oCur;
				string sCodeName = CodeName( kcd );
				// Each line shows the code in hex and decimal, e.g. "0x1234 (4660) Name", and ends
				// in CR LF.
				sb.AppendFormat( "0x{0:x4} ({1}) {2}\r\n", (int)kcd, (int)kcd, sCodeName );
			}
			return sb.ToString();
		}
		/// <summary>
		/// Defines valid numeric types and the array representation of those
		/// types. Used to map input values to file types and to control
		/// reflection frameworks of various kinds.
		/// </summary>
		public struct NumericType
		{
			public EXIFPropertyTypes ept;
			/// <summary>
			/// Scalar C# numeric type.
			/// </summary>
			public System.Type tNumr;
			/// <summary>
			/// For array purposes, the array instance of the scalar.
			/// </summary>
			public System.Type tArray;
			/// <summary>
			/// Size in bytes of the C# numeric type
			/// </summary>
			public int iUnitSize;
			/// <summary>
			/// Store the arguments into the structure of the same
			/// names and order.
			/// </summary>
			/// <param name="tNumr">Scalar type</param>
			/// <param name="tArray">Array type</param>
			/// <param name="iUnitSize">Scalar size in bytes</param>
			public NumericType( EXIFPropertyTypes ept, System.Type tNumr, System.Type tArray, int iUnitSize )
			{
				this.ept = ept;
				this.tNumr = tNumr;
				this.tArray = tArray;
				this.iUnitSize = iUnitSize;
			}
		}
    }
}
