using System;
using System.Text;
using System.Drawing.Imaging;


namespace ZenraTra.Imaging {
    /// <summary>
    /// abstract subclass of EXIFTagBase, adds typing and underlying constructor processing
    /// </summary>
    /// <typeparam name="T">value type</typeparam>
    public abstract class EXIFTagTyped<T> : EXIFTagBase {
        /// <summary>
        /// abstract accessor for the tag value, if any
        /// </summary>
        public abstract T Value { get; set; }
        /// <summary>
        /// the base-class Comparison below checks the descriptor and then delegates here with the
        /// other tag's value.
        /// </summary>
        public abstract EXIFTagBase.ECompare Comparison(T tOther);
        public abstract override void FromString(string s);
        /// <summary>
        /// <para>the range of data items in the tag, eg the number
        /// of rational numbers in an array.  value is zero if unavailable
        /// </para>
        /// <para>in general, the data range for the data type should be
        /// one, eg a scalar value (or a value string).  if the range is larger
        /// representation of the tag may be of a more complicated nature.
        /// </para>
        /// </summary>
        protected int cRange = 1;

        // encoding
        protected System.Text.Encoding encdr = System.Text.Encoding.ASCII;
        /// <summary>
        /// basic constructor initializes from a value
        /// </summary>
        /// <param name="tdesc">descriptor</param>
        /// <param name="t">value</param>
        /// <remarks>(constructors don't get inherited)</remarks>
        protected EXIFTagTyped(ExifTypeDescriptor tdesc, T t)
            : base(tdesc, null) {
            // the encoder must be chosen before Value is assigned, since string subclasses encode
            // through it in their setters.
            SetEncoder();
            // this runs the subclass's Value setter before the subclass constructor body, so that
            // setter must not depend on fields assigned in that body.
            Value = t;
        }

        /// <summary>
        /// basic constructor initializes from base class
        /// </summary>
        /// <param name="tdesc">type descriptor</param>
        /// <param name="abValue">data array</param>
        protected EXIFTagTyped(ExifTypeDescriptor tdesc, byte[] abValue)
            : base(tdesc, abValue) {
            SetEncoder();
        }
        private void SetEncoder() {
            // only the UnicodeString subtype switches away from ASCII; Encoding.Unicode is UTF-16
            // little-endian.
            if (Descriptor.Subtype == EXIFPropertySubType.UnicodeString) {
                this.encdr = System.Text.Encoding.Unicode;
            }
        }
        /// <summary>
        /// accessor for the character encoder
        /// </summary>
        public System.Text.Encoding Encoder { get { return encdr; } }

        // overridden properties
        /// <summary>
        /// as for the base class, returns the .NET equivalent of T
        /// </summary>
        public override Type TagType { get { return typeof(T); } }
        /// <summary>
        /// override returns true if T is a string or array of strings
        /// </summary>
        public override bool IsString { 
            get { 
                // for array types the element type is tested, so string[] also counts as a string.
                Type typ = IsArray ? TagType.GetElementType() : TagType;
                return (typ == typeof(string));
            } 
        }
        /// <summary>
        /// override returns true if T is an array
        /// </summary>
        public override bool IsArray { get { return this.TagType.IsArray; } }
        // basics support
        /// <summary>
        /// returns the current value of the contents
        /// </summary>
        public override object ValueAsObject { get { return this.Value; } }

        public override string ToString() {
            T tsr = Value;
            // a null value gives null, not an empty string.
            return (tsr == null) ? null : tsr.ToString();
        }
        public override int GetHashCode() {
            return base.GetHashCode();
        }
        /// <summary>
        /// new-style comparison method, equal only if data descriptors
        /// are equal, and data values are equal
        /// </summary>
        public override bool Equals(object obj) {
            // every failure, including a null or differently typed argument, ends as false through
            // the catch.
            bool bRet = false;
            try {
                EXIFTagTyped<T> etg = (EXIFTagTyped<T>)obj;
                bRet = (Descriptor.Code == etg.Descriptor.Code);
                if (bRet) {
                    if (this.IsArray) {
                        // array subclasses must override Equals; this path throws internally, and
                        // the catch turns that into false.
                        throw new EXIFTagException("Internal error: standard operator Equals invoked for array class");
                    }
                    T t = this.Value;
                    T to = etg.Value;
                    // a null value on this side throws and so also reads as not equal.
                    bRet = t.Equals(to);
                }
            } catch {
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// generic base class comparison method
        /// </summary>
        /// <param name="etbOther">object to which THIS is being compared</param>
        /// <returns>invalid, high, low, or equal</returns>
        /// <remarks>comparisons only allowed with the same object type</remarks>
        public override ECompare Comparison(EXIFTagBase etbOther) {
            // only the very same descriptor instance qualifies; a distinct descriptor with
            // identical content still gives Invalid.
            if (!Object.ReferenceEquals(Descriptor, etbOther.Descriptor)) {
                return ECompare.Invalid;
            }
            EXIFTagTyped<T> etOth = (EXIFTagTyped<T>)etbOther;
            return Comparison(etOth.Value);
        }
        /// <summary>
        /// attempt to extract a numeric value from an object
        /// </summary>
        /// <returns>the int value of the object</returns>
        protected int[] ExtractNumeric() {
            // DataRange is -1 when there is no data, and allocating an array of that size throws.
            int cRange = DataRange;
            int cBase = TypeSize;
            if (cBase < 0) {
                throw new EXIFTagException("Invalid attempt to parse property item data as numeric");
            }
            int[] aiRet = new int[cRange];
            for (int i = 0; i < cRange; i++) {
                // assemble the primitive, signed in some cases
                long ivSample = 0;
                // items are read little-endian at cBase bytes each: with cBase 2, the bytes 34 12
                // (hex) give 0x1234, which is 4660.
                int ix1 = i * cBase;
                int ix2 = ix1 + cBase;
                if (ix2 > abData.Length) {
                    throw new EXIFTagException("Integer property item out of range in numeric parsing");
                }
                for (int j = 0; j < cBase; j++) {
                    long ib = abData[ix1 + j];
                    ib <<= j * 8;
                    ivSample += ib;
                }
                // signed analysis: only the signed types read a set top bit as negative
                if (Type == EXIFPropertyTypes.SignedByte || Type == EXIFPropertyTypes.SignedInt) {
                    bool bSigned = ((abData[ix2 - 1] & 0x80) > 0);
                    if (bSigned) {
                        ivSample -= 1L << (cBase * 8);
                    }
                }
                // Convert.ToInt32 throws OverflowException for a sample outside the int range.
                aiRet[i] = Convert.ToInt32(ivSample);
            }
            this.cRange = aiRet.Length; // range informational by default view
            return aiRet;
        }
        /// <summary>
        /// <para>inject an array of int values into the data array, using the declared EXIF
        /// type to pack the data</para>
        /// </summary>
        /// <param name="aiValue">the integer array</param>
        protected void StoreNumeric(int[] aiValue) {
            // values are written little-endian and truncated to cBase bytes: 300 with cBase 1
            // stores 44, and -1 with cBase 2 stores FF FF.
            int cBase = TypeSize;
            int cData = aiValue.Length * cBase;
            byte[] abData = new byte[cData];
            int ix2 = 0;
            for (int i = 0; i < aiValue.Length; i++) {
                int iv = aiValue[i];
                for (int j = 0; j < cBase; j++) {
                    byte b = (byte)(iv & 0xff);
                    abData[ix2 + j] = b; iv >>= 8;
                }
                ix2 += cBase;
            }
            // the field is assigned directly, so this freshly built array is kept without the Data
            // setter's extra copy.
            this.abData = abData;
            cRange = aiValue.Length;
        }
        /// <summary>
        /// same as the other numeric extraction methods, to extract an array of rational fractions
        /// </summary>
        /// <returns>the array of rational numbers</returns>
        protected EXIFRational[] ExtractRationals() {
            // take the count from the descriptor
            int cArray = Descriptor.Count;
            EXIFRational[] xrat = new EXIFRational[cArray];
            for (int i = 0; i < cArray; i++) {
                int ix = i * EXIFRational.SizeInBytes;
                xrat[i] = new EXIFRational(this.Data, ix);
            }
            cRange = xrat.Length;
            return xrat;
        }
        /// <summary>
        /// creator for rational values
        /// </summary>
        /// <param name="arats">array of rational values</param>
        protected void StoreRationals(EXIFRational[] arats) {
            // the array length must equal the descriptor's count exactly; a mismatch throws before
            // the stored data changes.
            if (arats.Length != Descriptor.Count) {
                throw new EXIFTagException(
                    "EXIFTagRation.StoreRationals: range size <> type size");
            }
            byte[] abDataX = new byte[arats.Length * EXIFRational.SizeInBytes];
            for (int i = 0; i < arats.Length; i++) {
                byte[] abX = arats[i].ToByteArray();
                int ix = i * EXIFRational.SizeInBytes;
                for (int j = 0; j < abX.Length; j++) {
                    abDataX[ix + j] = abX[j];
                }
            }
            this.abData = abDataX;
        }
        // string form of the data up to the first null character, uses Data
        protected string ValueString {
            get {
                string sr = null;
                try {
                    if (Data != null) {
                        sr = this.encdr.GetString(Data);
                        // the text ends at the first NUL, and data without one is returned whole.
                        // Under the Unicode encoder the NUL is a two-byte zero character.
                        int ix = sr.IndexOf('\0');
                        if (ix >= 0) {
                            sr = sr.Substring(0, ix);
                        }
                    }
                } catch {
                    // a decoding failure is reported as null, the same as having no data.
                    sr = null;
                }
                return sr;
            }
            set {
                if (value == null) {
                    this.Data = null; return;
                }
                this.Data = encdr.GetBytes(value);
            }
        }

        /// <summary>
        /// returns the presumed or declared number of data items in the tag.  it is
        /// common to delcare a range but not to make the actual range match it.
        /// the 'DataRange' value provides information on the role of the tag data
        /// block.
        /// </summary>
        public int Range { get { return cRange; } }
        /// <summary>
        /// with known basic type (eg 8 for rational) return the number of rational objects
        /// contained in the supplied data block
        /// </summary>
        protected int DataRange {
            get {
                int ibase = TypeSize;
                // -1 marks either no usable type size or no data.
                if (ibase < 0 || Data == null || Data.Length < 1) {
                    return -1;
                }
                // the byte length must be a whole multiple of the type size: 10 bytes of a 4-byte
                // type give 2 items, and 2 x 4 is 8, not 10, so this throws.
                int iReal = Data.Length / ibase;
                int ichk = iReal * ibase;
                if (this.abData.Length != ichk) {
                    throw new EXIFTagException("incorrect data length in EXIFPropertyItem");
                }
                return iReal;
            }
        }
    }
}
