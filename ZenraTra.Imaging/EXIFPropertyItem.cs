using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing.Imaging;
using System.Drawing;


namespace ZenraTra.Imaging {
    /// <summary>
    /// exception specifically tagged for EXIF property errors
    /// </summary>
    public class EXIFTagException : ZenraTra.General.FormatableException {
        /// <summary>
        /// constructor, simple message
        /// </summary>
        /// <param name="sMsg">exception message</param>
        public EXIFTagException(String sMsg) : base(sMsg) { }
        /// <summary>
        /// constructor with message and inner exception
        /// </summary>
        /// <param name="sMsg">message string</param>
        /// <param name="exInner">inner exception</param>
        public EXIFTagException(String sMsg, Exception exInner) : base(sMsg, exInner) { }
        /// <summary>
        /// formatting constructor
        /// </summary>
        /// <param name="sMsg">format message</param>
        /// <param name="args">format substitution args</param>
        public EXIFTagException(String sMsg, params object[] args) : base(sMsg, args) { }
        /// <summary>
        /// formatting constructor with inner exception
        /// </summary>
        /// <param name="exInner">inner exeption</param>
        /// <param name="sMsg">format message</param>
        /// <param name="args">format arguments</param>
        public EXIFTagException(Exception exInner, String sMsg, params object[] args) : base(exInner, sMsg, args) { }
    }

    /// <summary>
    /// abstract base class for EXIF tag objects, implementing most
    /// supporting methods and leaving data type specifications to
    /// subclasses
    /// </summary>
    /// <remarks>
    /// <para>all subclasses are associated with the TypeValue
    /// in the EXIF Type Descriptor, which in turn can unambiguously
    /// provide documented content formats and structures.  this tags
    /// and classifies different solutions to the data formatting
    /// and parsing problem and then uses generic mechanisms to decide
    /// which tags are best used to represent observed data.  in most
    /// cases, the tags extracted from an original image can only
    /// reliably be passed backwards.  updating data will be sketchy
    /// where documentation is unavailable.</para>
    /// </remarks>
    public abstract class EXIFTagBase {
        // forward reference class for creator dictionary
        protected class CreatorDictionary : Dictionary<TypeTag, CreationDelegator> { }
        // creator delegation callback signatures
        /// <summary>
        /// delegate function signature for creation by processing property data
        /// </summary>
        /// <param name="tdesc">reference to a TypeDescriptor object</param>
        /// <param name="abValue">the actual property data</param>
        /// <returns>property tag</returns>
        public delegate EXIFTagBase DelegateCreateByData(ExifTypeDescriptor tdesc, byte[] abValue);
        /// <summary>
        /// delegate function signature for creation by interpreting a variable argument
        /// value structure
        /// </summary>
        /// <param name="tdesc">reference to a suitable TypeDescriptor object</param>
        /// <param name="oValue">argument object</param>
        /// <returns>property tag object</returns>
        public delegate EXIFTagBase DelegateCreateByValue(ExifTypeDescriptor tdesc,
            object oValue);
        // comparison enumeration
        /// <summary>
        /// enumeration describing the result of a comparison
        /// </summary>
        public enum ECompare {
            /// <summary>
            /// not comparable
            /// </summary>
            Invalid,
            /// <summary>
            /// A &lt; B
            /// </summary>
            Low,
            /// <summary>
            /// A == B
            /// </summary>
            Equal,
            /// <summary>
            /// A &gt; B
            /// </summary>
            High
        }
        // storage for the original ID code
        protected int iCodeOriginal;
        // data storage
        protected byte[] abData;    
        /// <summary>
        /// Dirty and Deleted are separate flags, except that setting Deleted always forces Dirty
        /// on; see the Deleted property.
        /// </summary>
        protected bool bDirty;      // dirty if damaged
        protected bool bDeleted;    // deletion flag
        /// <summary>
        /// initialize or reinitialize data stored in a tag
        /// </summary>
        /// <param name="s">string representation</param>
        /// <remarks>
        /// <para>comments say that string parsing is not in general doable.
        /// as such, most override methods may either throw an exception or
        /// return without doing anything.  since this is a tag class, the
        /// internal Data may have already been loaded and it may be possible
        /// to provide a useful static verification classification since that
        /// won't be empirical</para>
        /// </remarks>
        public abstract void FromString(string s);
        /// <summary>
        /// the C# type for the retrieved value; for string classes this is typeof(string)
        /// or for array returns..
        /// </summary>
        public abstract Type TagType { get; }
        /// <summary>
        /// returns true if the tag type is a string or array of strings
        /// </summary>
        public abstract bool IsString { get; }
        /// <summary>
        /// returns true if the property tag represents data that can be enumerated
        /// </summary>
        public abstract bool IsArray { get; }
        /// <summary>
        /// return the value of an object as an untyped object
        /// </summary>
        public abstract object ValueAsObject { get; }
        /// <summary>
        /// method to establish relative size of two items, used to support
        /// comparison and sorting by EXIFPropertyItem
        /// </summary>
        /// <param name="etbOther">other value to be compared to this</param>
        /// <returns>invalid, high, low, or equal depending on relative value</returns>
        /// <remarks>
        /// sorting and comparison operations <b>only</b> are supported on objects
        /// whose TypeDescriptors are exactly the same object reference
        /// </remarks>
        public abstract ECompare Comparison(EXIFTagBase etbOther);
        /// <summary>
        /// static helper to retrieve TypeDescriptor object which describes a presumably
        /// unknown PropertyItem structure
        /// </summary>
        /// <param name="prop">the PropertyItem in question</param>
        /// <returns>reference to an appropriate TypeDescriptor object</returns>
        public static ExifTypeDescriptor GetDescriptor(PropertyItem prop) {
            // the descriptor is looked up from the id, the declared type and the byte length
            // together.
            return ExifTypeDescriptor.GetItemInfo(prop.Id, prop.Type, prop.Len);
        }
        /// <summary>
        /// a static date value (1 January 1900) representing an unset data field.
        /// can be used as a test for uninitialized data.
        /// </summary>
        public static DateTime DateVoid {
            get { return EXIFTagBase.dtVoid; }
        }
        // date value denoting an unset date field
        protected static DateTime dtVoid = new DateTime(1900, 1, 1, 0, 0, 0);
        // static creation helpers
        /// <summary>
        /// structure to supply identification signatures to support object creation
        /// methods
        /// </summary>
        /// <remarks>
        /// provided to support construction of tag objects by parsing
        /// PropertyItem structures and by initialization from managed data values
        /// </remarks>
        public struct TypeTag {
            /// <summary>
            /// TypeTag is the key of the creator table; as a struct it compares all four fields,
            /// which is why every key stored or looked up has typ set to null.
            /// </summary>
            public EXIFPropertyTypes ept;
            public EXIFPropertySubType est;
            public bool bArray;
            public Type typ;
            /// <summary>
            /// initialize the signature according to the information in a tag descriptor
            /// </summary>
            /// <param name="tdesc">the descriptor object</param>
            /// <remarks>the TypeTag typ component is left null, used only for "by value" construction</remarks>
            public TypeTag(ExifTypeDescriptor tdesc) {
                ept = tdesc.Type;
                est = tdesc.Subtype;
                // a Count of 0 or 1 counts as a scalar; only counts above 1 select array creators.
                bArray = (tdesc.Count > 1);
                typ = null;
            }
            /// <summary>
            /// initialize the signature with explicit values for all components
            /// </summary>
            public TypeTag(EXIFPropertyTypes ept,
                EXIFPropertySubType est, bool bArray, Type typ) {
                this.ept = ept;
                this.est = est;
                this.bArray = bArray;
                this.typ = typ;
            }
        }
        /// <summary>
        /// structure which combines the TypeTag information and creation callbacks
        /// </summary>
        public class CreationDelegator {
            /// <summary>
            /// tgt keeps the registered typ, unlike the dictionary key; CreationHelper checks value
            /// arguments against it.
            /// </summary>
            public TypeTag tgt;                 // signature
            public DelegateCreateByData dlgData;// callback for creation by raw data
            public DelegateCreateByValue dlgValue; // callback for creation by type-specific value

            /// <summary>
            /// creates a CreationDelegator structure from the specified parameters.  the only
            /// persistent use of this class is to associate a provided signature with supplied
            /// callbacks in a table.
            /// </summary>
            /// <param name="tgt">the signature TypeTag object</param>
            /// <param name="dlgData">the creation callback for creation from raw data blocks</param>
            /// <param name="dlgValue">the creation callback for creation from structured data, such as strings</param>
            public CreationDelegator(TypeTag tgt, DelegateCreateByData dlgData, DelegateCreateByValue dlgValue) {
                this.tgt = tgt;
                this.dlgData = dlgData;
                this.dlgValue = dlgValue;
            }
        }
        /// <summary>
        /// this static dictionary is used by the Initialize method to inform
        /// clients which are willingly initialized how to create tags of suitable
        /// type
        /// </summary>
        protected static CreatorDictionary dictCreators = new CreatorDictionary();
        /// <summary>
        /// set once Initialize has registered the creators of all tag classes, so that
        /// repeated calls to Initialize do nothing
        /// </summary>
        private static bool bInit = false;

        /// <summary>
        /// helper to retrieve an associated CreationDelegator object for a supplied
        /// type descriptor
        /// </summary>
        /// <param name="tdesc">the type descriptor object</param>
        /// <returns>appropriate CreationDelegator object or null if not available</returns>
        protected static CreationDelegator FindCreator(ExifTypeDescriptor tdesc) {
            // a null descriptor throws; a descriptor with no registered creator returns null
            // instead.
            if (tdesc == null) {
                throw new EXIFTagException("EXIFTagBase.FindCreator: invalid descriptor");
            }
            // creators are registered lazily on the first lookup, and both CreationHelper
            // overloads come through here.
            Initialize();
            TypeTag tgt = new TypeTag(tdesc);
            CreationDelegator dlgRet = null;
            if (EXIFTagBase.dictCreators.ContainsKey(tgt)) {
                dlgRet = EXIFTagBase.dictCreators[tgt];
            }
            return dlgRet;
        }
        /// <summary>
        /// helper used to register a set of creators with specified data and value creation
        /// callbacks, used by subclasses to establish support at static construction time
        /// </summary>
        /// <param name="atgt">array of data type descriptors, property type alone may be
        /// used to create multiple members eg ...UnknownSubtype will be retreated</param>
        /// <param name="dlgData">the data-based creation callback</param>
        /// <param name="dlgValue">the value-based creation callback</param>
        /// <remarks>
        /// <para>used by subclasses during the static construction Initialize method
        /// to register specifications for the objects they will create and who will
        /// do the creation.</para>
        /// </remarks>
        protected static void RegisterCreators(TypeTag[] atgt,
            DelegateCreateByData dlgData, DelegateCreateByValue dlgValue) {
            // construct a CreationDelegator object for each supplied TypeTag
            // signature
            CreationDelegator dlg;
            foreach (TypeTag tgt1 in atgt) {
                dlg = new CreationDelegator(tgt1, dlgData, dlgValue);
                // the key copy drops typ, so two signatures that differ only in their C# type
                // count as the same claim; the delegator still holds the full signature.
                TypeTag tgt = tgt1; tgt.typ = null;
                if (EXIFTagBase.dictCreators == null) {
                    throw new EXIFTagException("EXIFTagBase.RegisterCreator: static construction error");
                } else if (EXIFTagBase.dictCreators.ContainsKey(tgt)) {
                    // each combination of type, subtype and array flag may be claimed by one class
                    // only; a second claim throws, and that exception surfaces from the first
                    // FindCreator call.
                    throw new EXIFTagException("EXIFTagBase.RegisterCreator: duplicate data type claim");
                }
                EXIFTagBase.dictCreators[tgt] = dlg;
            }
        }

        /// <summary>
        /// ensure at least once invocation per program instance for admin tasks
        /// </summary>
        private static void Initialize() {
            // the flag is set before registering, so the Register calls run at most once per
            // process; if one of them throws, later calls do not retry.
            if (bInit) return; bInit = true;    // combination return if running twice, set if not
            EXIFTagBytes.Register();
            EXIFTagMultiString.Register();
            EXIFTagString.Register();
            EXIFTagDateTime.Register();
            EXIFTagRationalArray.Register();
            EXIFTagRational.Register();
            EXIFTagNumericArray.Register();
            EXIFTagNumeric.Register();
            EXIFTagUnicodeString.Register();
        }


        /// <summary>
        /// the type descriptor for this tag
        /// </summary>
        protected ExifTypeDescriptor exifDesc = ExifTypeDescriptor.DefaultDescriptor;

        /// <summary>
        /// subclass constructor, initialized from a PropertyItem
        /// </summary>
        /// <param name="prop">the embedded PropertyItem object</param>
        public EXIFTagBase(PropertyItem prop) {
            // the descriptor is taken from the raw item before the data is stored; the data is
            // copied, so later changes to prop.Value do not reach the tag.
            exifDesc = GetDescriptor(prop);
            // OriginalCode keeps the raw id from the file even when the descriptor reports an
            // unknown code.
            iCodeOriginal = prop.Id;
            Data = prop.Value;
        }
        /// <summary>
        /// subclass constructor, specified type info and data block
        /// </summary>
        /// <param name="tdesc">type descriptor object</param>
        /// <param name="abValue">data block</param>
        public EXIFTagBase(ExifTypeDescriptor tdesc, byte[] abValue) {
            exifDesc = tdesc;
            // here the original code comes from the descriptor, so for an unknown descriptor it is
            // the unknown code value rather than any file id.
            iCodeOriginal = (int) tdesc.Code;
            Data = abValue;
        }
        /// <summary>
        /// subclass constructor, type info only
        /// </summary>
        protected EXIFTagBase(ExifTypeDescriptor tdesc) {
            // Data stays null until the subclass assigns it, typically through its Value setter.
            exifDesc = tdesc;
            iCodeOriginal = (int)tdesc.Code;
        }
        /// <summary>
        /// return the original code LUID associated with this property
        /// </summary>
        public int OriginalCode { get { return iCodeOriginal; } }
        /// <summary>
        /// get the stored ExifTypeDescriptor object, provides information
        /// on the data types and semantics of the data
        /// </summary>
        public ExifTypeDescriptor Descriptor { get { return exifDesc; } }
        /// <summary>
        /// get the overall property type
        /// </summary>
        public EXIFPropertyTypes Type { get { return exifDesc.Type; } }
        /// <summary>
        /// get the EXIF codeword token
        /// </summary>
        public KnownEXIFIDCodes Code { get { return exifDesc.Code; } }
        /// <summary>
        /// if set, indicates that data is missing or inconsistent.  this is only
        /// of use to internal mechanics.
        /// </summary>
        public bool Dirty { get { return this.bDirty; } set { this.bDirty = value; } }
        /// <summary>
        /// if set, indicates that this property should not be used.  it may still
        /// be used to support image editing.
        /// </summary>
        public bool Deleted {
            get { return bDeleted; }
            // marking or unmarking a tag as deleted always sets Dirty; clearing Deleted does not
            // clear Dirty.
            set { bDeleted = value; Dirty = true; }
        }
        /// <summary>
        /// size of type in bytes.
        /// </summary>
        public int TypeSize { get { return Descriptor.BaseTypeSize(); } }
        /// <summary>
        /// returns true if the descriptor matches a known, supported
        /// EXIF tag
        /// </summary>
        public bool IsKnownCode { get { return (exifDesc.Code != KnownEXIFIDCodes.UnknownCode); } }
        /// <summary>
        /// returns true if the descriptor is either an <b>unknown</b> EXIF code,
        /// or else the observed type value matches the declared type value for the
        /// descriptor
        /// </summary>
        public bool IsExpectedType {
            get {
                KnownEXIFIDCodes kcd = this.Code;
                // unknown codes are accepted without any type check.
                if (kcd == KnownEXIFIDCodes.UnknownCode) return true; // skip verification
                ExifTypeDescriptor tdesc = this.Descriptor;
                if (tdesc == null) return false;    // non-EXIF
                if (tdesc.Type == this.Type) return true;
                return false;
            }
        }
        /// <summary>
        /// returns true if there are no data contents
        /// </summary>
        public bool IsDegenerate { get { return (Data == null || Data.Length == 0); } }
        /// <summary>
        /// gets a copy of the data, can only be set by subclasses
        /// </summary>
        protected byte[] Data {
            get {
                if(abData == null) return null;
                // each read returns a fresh copy, so callers cannot change the stored bytes, and
                // every access allocates.
                return (byte[]) abData.Clone();
            }
            set {
                // null is stored as null; any other array is copied element by element, so the
                // caller keeps no handle on the stored bytes.
                if (value == null) { abData = value; return; }
                abData = new byte[value.Length];
                for (int i = 0; i < value.Length; i++) abData[i] = value[i];
            }
        }
        /// <summary>
        /// convert a string representation of an array of integer values
        /// into an actual array of values.  values can be either decimal or hexadecimal
        /// and the values should be separated by spaces
        /// </summary>
        /// <param name="sData">the string representation</param>
        /// <param name="bHex">false for base 10, true for base 16</param>
        /// <returns>the array of values</returns>
        /// <remarks>an invalid input string yields an empty array</remarks>
        public static int[] StringToIntArray(string sData, bool bHex) {
            // callers get this empty array for any failure, including a null string or a bad
            // character, because the catch below swallows the exception.
            int[] ipa = new int[0];
            try {
                System.Collections.ArrayList al = new System.Collections.ArrayList();
                int iTemp = 0;
                int cScan = 0; // number of chars consumed
                int Radix = bHex ? 16 : 10;
                foreach (char ch in sData) {
                    if (char.IsWhiteSpace(ch)) {
                        // a value ends at whitespace; a run of several whitespace characters adds
                        // nothing extra because cScan is reset to 0.
                        if (cScan > 0) al.Add(iTemp);
                        iTemp = 0; cScan = 0;
                        continue;
                    }
                    cScan++;
                    char chu = char.ToUpper(ch);
                    const string sDigits = "0123456789ABCDEF";
                    int ixd = sDigits.IndexOf(chu);
                    // a digit outside the radix rejects the whole string, so "1A" fails in
                    // decimal; signs and prefixes such as 0x are not digits either. With bHex set,
                    // "1F 20" parses to 31 and 32.
                    if (ixd < 0 || ixd >= Radix) {
                        throw new EXIFTagException("invalid numeric characters in EXIF numeric property array string '{0}'",
                            sData);
                    }
                    iTemp *= Radix;
                    iTemp += ixd;
                }
                // convert residual value
                if (cScan > 0) al.Add(iTemp);
                ipa = new int[al.Count];
                int i = 0;
                foreach (int ix in al) ipa[i++] = ix;
            } catch { }
            return ipa;
        }
        /// <summary>
        /// convert an integer constant into the desired numeric type.
        /// </summary>
        /// <param name="i">the integer constant</param>
        /// <param name="t">the desired numeric type, one of char, byte, sbyte, short, int</param>
        /// <returns>the value as type t</returns>
        private static object ConvertNumeric(int i, Type t) {
            // only byte, sbyte, short, int and char are accepted; any other type throws. The
            // Convert calls throw OverflowException when i does not fit, for example 300 as a
            // byte.
            object o = null;
            if (t == typeof(byte)) {
                o = Convert.ToByte(i);
            } else if (t == typeof(sbyte)) {
                o = Convert.ToSByte(i);
            } else if (t == typeof(int)) {
                o = Convert.ToInt32(i);
            } else if (t == typeof(short)) {
                o = Convert.ToInt16(i);
            } else if (t == typeof(char)) {
                o = Convert.ToChar(i);
            } else {
                throw new EXIFTagException("EXIFTagBase.ConvertNumeric: cannot convert int to {0}", t.Name);
            }
            return o;
        }
        /// <summary>
        /// convert a string representation of a numeric array.  this uses the int conversion
        /// and just injects it into an appropriately typed array.
        /// </summary>
        /// <typeparam name="T">numeric type supported by ConvertNumeric</typeparam>
        /// <param name="sData">the string from which to parse</param>
        /// <returns>the array of parsed values</returns>
        /// <remarks>values are parsed as decimal</remarks>
        public static T[] StringToNumericArray<T>(string sData) {
            // parsing is always decimal. An empty or invalid string gives an empty T array; a
            // value too large for T throws from ConvertNumeric rather than being dropped.
            int[] ipa = StringToIntArray(sData, false);
            T[] tta = new T[ipa.Length];
            int i = 0;
            foreach (int iv in ipa) {
                // the unboxing cast succeeds because ConvertNumeric returns a boxed value of
                // exactly type T.
                tta[i++] = (T) ConvertNumeric(iv, typeof(T));
            }
            return tta;
        }
        
        /// <summary>
        /// compare two arrays, assumes all elements convertible to float for
        /// scalar representation.  return values determine which of A or B is higher.
        /// </summary>
        /// <typeparam name="T">numeric type</typeparam>
        /// <param name="aa">array A</param>
        /// <param name="ab">array B</param>
        /// <returns>Low, Equal, or High comparison status, or Invalid for unsupported return mismatch</returns>
        /// <remarks>Invalid status reflects a length mismatch between A and B</remarks>
        public static EXIFTagBase.ECompare CompareArrays<T>(T[] aa, T[] ab) {
            // arrays of different lengths are not ordered at all; for equal lengths the first
            // differing element decides, so {1, 5} against {2, 0} is Low.
            if (aa.Length != ab.Length) return ECompare.Invalid;
            for (int i = 0; i < aa.Length; i++) {
                float fa = Convert.ToSingle(aa[i]);
                float fb = Convert.ToSingle(ab[i]);
                if (fa.Equals(fb)) continue;
                if (fa < fb) return ECompare.Low;
                return ECompare.High;
            }
            return ECompare.Equal;
        }
        /// <summary>
        /// compare two strings case-insensitively.
        /// </summary>
        /// <param name="sa">string A</param>
        /// <param name="sb">string B</param>
        /// <returns>Low, Equal, or High comparison status</returns>
        public static ECompare CompareStrings(string sa, string sb) {
            // the true argument makes the comparison case-insensitive under the current culture,
            // so results can vary with the thread culture.
            int iCmp = String.Compare(sa, sb, true);
            if (iCmp != 0) return (iCmp < 0) ? ECompare.Low : ECompare.High;
            return ECompare.Equal;
        }
        /// <summary>
        /// return a string description of an array of numerical values
        /// </summary>
        /// <typeparam name="T">the array's numeric type, being some form of int</typeparam>
        /// <param name="ats">the array contents</param>
        /// <param name="bComma">whether to separate values by commas.</param>
        /// <returns>the string representation</returns>
        public static string PrintArray<T>(T[] ats, bool bComma) {
            StringBuilder sb = new StringBuilder();
            // every value, including the last, is followed by the separator; an empty array yields
            // an empty string.
            string sf = bComma ? "{0}, " : "{0} ";
            foreach (T ti in ats) {
                sb.AppendFormat(sf, ti);
            }
            return sb.ToString();
        }
        /// <summary>
        /// format data values as a string, optionally using a hexadecimal
        /// numeric representation
        /// </summary>
        /// <param name="bHex">true for hexadecimal form</param>
        /// <returns>the string form of the data</returns>
        public string Print(bool bHex) {
            StringBuilder sb = new StringBuilder();
            // hex output has no 0x prefix or padding, so 10 prints as "a".
            string sf = bHex ? "{0:x} " : "{0} ";
            // this reads abData directly, so a tag with no data throws NullReferenceException
            // here.
            foreach (byte bv in abData) {
                sb.AppendFormat(sf, bv);
            }
            return sb.ToString();
        }
        /// <summary>
        /// format data values as a string using base 10 numeric representation
        /// </summary>
        public virtual string Print() { return Print(false); }

        /// <summary>
        /// provide a string representation of the underlying type and data contents
        /// </summary>
        /// <returns>the string form</returns>
        /// <remarks>false success is not allowed... may completely break the program since this
        /// is the default behavior for some toString()-dependent objects.  throws if problems</remarks>
        public string InformationString() {
            // this throws rather than returning partial text, and ToString calls it, so ToString
            // throws for a tag whose type check fails.
            if (Descriptor == null) {
                throw new EXIFTagException("EXIFPropertyItem missing type descriptor reference");
            } else if (!this.IsExpectedType) {
                throw new EXIFTagException("EXIFPropertyItem is not expected data type");
            }
            ExifTypeDescriptor tdesc = Descriptor;
            EXIFPropertyTypes ept = tdesc.Type;
            EXIFPropertySubType sub = tdesc.Subtype;
            StringBuilder sb = new StringBuilder();
            int iBase = TypeSize;
            // a type size below 1 reports one item. Example: 16 bytes of an 8-byte type report 2
            // items.
            int iRange = (iBase < 1) ? 1 : (this.Data.Length / iBase);
            sb.AppendFormat("[{0} (0x{1:x4}), {2}/{3}] {4} items, {5} bytes: ",
                tdesc.CodeName(), (int)Code, tdesc.TypeName(), tdesc.SubtypeName(),
                iRange, this.Data.Length);
            // Print is virtual, so the trailing data text is in the subclass's own format.
            sb.Append(Print());
            return sb.ToString();
        }
        /// <summary>
        /// ToString override, synonym for InformationString
        /// </summary>
        /// <returns>the string form</returns>
        public override string ToString() {
            return InformationString();
        }


        /// <summary>
        /// clone method, calls static clone method
        /// </summary>
        /// <returns>new copy of the object</returns>
        public EXIFTagBase Clone() {
            return Clone(this);
        }
        /// <summary>
        /// static clone method, reconstructs a new object without cloning
        /// </summary>
        /// <param name="tgb">the object to be cloned</param>
        /// <returns>new copy of the object</returns>
        public static EXIFTagBase Clone(EXIFTagBase tgb) {
            // the copy is rebuilt through the factory from the same descriptor and a copy of the
            // data, not by copying fields.
            EXIFTagBase etb = Create(tgb.Descriptor, tgb.Data);
            // Deleted must be set before Dirty, because the Deleted setter forces Dirty on;
            // setting Dirty last restores the source's value.
            etb.Deleted = tgb.Deleted; etb.Dirty = tgb.Dirty;
            return etb;
        }


        /*
         * factory methods, property item by supplied primatives
         */
        /// <summary>
        /// use the EXIF PropertyItem as parameter to create a new EXIFPropertyItem
        /// object
        /// </summary>
        /// <param name="prop">the input PropertyItem object</param>
        /// <returns>the created EXIFPropertyItem object</returns>
        public static EXIFTagBase Create(PropertyItem prop) {
            // the raw id and type are cast to the enums unchecked; values outside the named
            // members pass through as plain numbers.
            return Create((KnownEXIFIDCodes) prop.Id, (EXIFPropertyTypes) prop.Type, prop.Value);
        }

        /// <summary>
        /// use known code, known type, and data array to create a new EXIFPropertyItem
        /// object
        /// </summary>
        /// <param name="kcd">the KnownEXIFIDCodes code point</param>
        /// <param name="ept">the EXIF property type</param>
        /// <param name="abValue">the data array</param>
        /// <returns>the created tag object</returns>
        public static EXIFTagBase Create(KnownEXIFIDCodes kcd, EXIFPropertyTypes ept, byte[] abValue) {
            // cCount is a byte length, the same measure that GetDescriptor passes as prop.Len.
            int cCount = (abValue == null) ? 0 : abValue.Length;
            ExifTypeDescriptor tdesc = ExifTypeDescriptor.GetItemInfo((int)kcd, (int)ept, cCount);
            return Create(tdesc, abValue);
        }
        /// <summary>
        /// use the supplied type descriptor, which is appropriate to types which do not require
        /// externally provided data
        /// </summary>
        /// <param name="tdesc">the type descriptor to use</param>
        /// <returns>the newly created tag object</returns>
        public static EXIFTagBase Create(ExifTypeDescriptor tdesc) {
            // the cast selects the raw-data overload, so the data creator runs with no data
            // instead of the value creator.
            return Create(tdesc, (byte[])null);
        }

        /*
         * different version creates an object from a supplied, appropriately typed object
         */
        /// <summary>
        /// create by supplying a code but a value argument instead of raw data.  the underlying
        /// factory classes make the decision as to what to do.
        /// </summary>
        /// <param name="kcd">the known code to use</param>
        /// <param name="oValue">the ararangement object value.  its type must be consistent with the known type descriptor</param>
        /// <returns>the property object created with the supplied value</returns>
        public static EXIFTagBase Create(KnownEXIFIDCodes kcd, object oValue) {
            // the descriptor carries the default type for this code, so oValue must suit that
            // type.
            ExifTypeDescriptor tdesc = ExifTypeDescriptor.GetItemInfo(kcd); // uses default argument type
            return Create(tdesc, oValue);
        }

        /// <summary>
        /// create an object by suppling type information and a data array
        /// </summary>
        /// <param name="tdesc">type information</param>
        /// <param name="abValue">data array</param>
        /// <returns>newly constructed EXIFPropertyItem object</returns>
        public static EXIFTagBase Create(ExifTypeDescriptor tdesc, byte[] abValue) {
            EXIFTagBase etb = null;
            string sMsg = null;
            try {
                // any exception from creation, and a missing creator, both end in the
                // EXIFTagException below; the original exception survives only as message text,
                // not as the inner exception.
                etb = CreationHelper(tdesc, abValue);
            } catch (Exception e) {
                sMsg = e.Message;
            }
            if (etb == null) {
                throw new EXIFTagException("EXIFTagBase.Create: unable to create type '{0}' (by data) ({1})", tdesc.ToString(), sMsg);
            }
            return etb;
        }
        /// <summary>
        /// create an object by supplying type descriptor information and an object argument
        /// of the suitable type
        /// </summary>
        /// <param name="tdesc">type information</param>
        /// <param name="oValue">object value</param>
        /// <returns>the property object created with the supplied value</returns>
        /// <remarks>used when structured rather than raw data must be used to
        /// generate object, eg new strings for an edit</remarks>
        public static EXIFTagBase Create(ExifTypeDescriptor tdesc, object oValue) {
            EXIFTagBase etb = null;
            string sMsg = null;
            try {
                etb = CreationHelper(tdesc, oValue);
            } catch (Exception e) {
                sMsg = e.Message;
            }
            if (etb == null) {
                throw new EXIFTagException("EXIFTagBase.Create: unable to create type '{0}' (by value) ({1})", tdesc.ToString(), sMsg);
            }
            return etb;
        }
        /// <summary>
        /// common code to execute the actual data-based object creation
        /// </summary>
        /// <param name="tdesc">descriptor object for type to be created</param>
        /// <param name="abValue">source data</param>
        /// <returns>a managed tag object or null for a problem</returns>
        private static EXIFTagBase CreationHelper(ExifTypeDescriptor tdesc, byte[] abValue) {
            CreationDelegator dlgMake = FindCreator(tdesc);
            if (dlgMake == null) {
                return null;
            }
            return dlgMake.dlgData.Invoke(tdesc, abValue);
        }
        /// <summary>
        /// common code to execute the actual value-based object creation (no source data)
        /// </summary>
        /// <param name="tdesc">descriptor object for type to be created</param>
        /// <param name="oValue">source value</param>
        /// <returns>a managed tag object or null for a problem</returns>
        private static EXIFTagBase CreationHelper(ExifTypeDescriptor tdesc, object oValue) {
            CreationDelegator dlgMake = FindCreator(tdesc);
            if (dlgMake == null) {
                return null;
            }
            // a null value skips this check; otherwise the runtime type must equal the registered
            // type exactly, so a boxed short is refused where int is registered.
            if (oValue != null && dlgMake.tgt.typ != null && dlgMake.tgt.typ != oValue.GetType()) {
                string sErr = string.Format("EXIFTagBase.FindCreator: value type mismatch in type '{0}', found '{1}' but needed '{2}' ",
                    tdesc.ToString(), oValue.GetType().ToString(), dlgMake.tgt.typ.ToString());
                throw new EXIFTagException(sErr);
            }
            return dlgMake.dlgValue.Invoke(tdesc, oValue);
        }
        /// <summary>
        /// factory function to create a suitable PropertyItem structure from a tag
        /// for managed access to unmanaged code library
        /// </summary>
        /// <returns>an appropriate PropertyItem object to be attached to an Image object</returns>
        public virtual PropertyItem CreatePropertyItem() {
            // the property item is built from the descriptor's type and code, not from
            // OriginalCode.
            return EXIFTaggedImage.CreatePropertyItem((int)Type, (int)Code, Data);
        }
        /// <summary>
        /// safe downcast operator
        /// </summary>
        /// <typeparam name="T">output type</typeparam>
        /// <param name="tbase">base source type</param>
        /// <returns>cast object or null</returns>
        public static T Downcast<T>(EXIFTagBase tbase) where T : EXIFTagBase {
            if (tbase == null) return null;
            return tbase as T;
        }
        /// <summary>
        /// careful downcast operator
        /// </summary>
        /// <typeparam name="T">output type</typeparam>
        /// <param name="tbase">source type</param>
        /// <returns>cast object</returns>
        /// <remarks>throws exception on failure</remarks>
        public static T DowncastThrow<T>(EXIFTagBase tbase) where T : EXIFTagBase {
            // a null argument and a tag of the wrong class both end in the same exception.
            T tdown = Downcast<T>(tbase);
            if (tdown == null) {
                throw new EXIFTagException("EXIFTaggedImage: downcast failure");
            }
            return tdown;
        }
    }
}
