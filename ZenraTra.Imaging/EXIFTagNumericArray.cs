/*
 * EXIF tag class holding several integers, for the same property types as the single-number tag
 * but with the array flag set in each TypeTag. Register hands the type table and two factory
 * delegates to the base, which can then build instances either from raw bytes or from an int[]
 * value. Value reads and writes through the base's numeric packing, and the text, comparison and
 * equality members all work on that unpacked array.
 */
namespace ZenraTra.Imaging {
    /// <summary>
    /// provides support for EXIF tags which contain several numeric values
    /// </summary>
    public class EXIFTagNumericArray : EXIFTagTyped<int[]> {
        // creator support
        private static EXIFTagBase.DelegateCreateByData dlgCreateData = new DelegateCreateByData(
            (tdesc, abValue) => { return new EXIFTagNumericArray(tdesc, abValue); });
        /// <summary>
        /// Casts the boxed value to int[]; a value of any other type throws InvalidCastException.
        /// </summary>
        private static EXIFTagBase.DelegateCreateByValue dlgCreateValue = new DelegateCreateByValue(
            (tdesc, oValue) => { return new EXIFTagNumericArray(tdesc, (int[])oValue); });
        /// <summary>
        /// registers the tag object creators of this class
        /// </summary>
        internal static void Register() {
            // Static initialisers run before any static method, so atgt and both delegates are set
            // by the time they are passed here.
            RegisterCreators(atgt, dlgCreateData, dlgCreateValue);
        }
        /// <summary>
        /// the array twins of the EXIFTagNumeric signatures
        /// </summary>
        private static EXIFTagBase.TypeTag[] atgt = { 
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.Short, EXIFPropertySubType.Normal, true, typeof(int[])),
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.SignedByte, EXIFPropertySubType.Normal, true, typeof(int[])),
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.SignedChar, EXIFPropertySubType.Normal, true, typeof(int[])),
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.SignedInt, EXIFPropertySubType.Normal, true, typeof(int[])),
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.UnsignedByte, EXIFPropertySubType.Normal, true, typeof(int[])),
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.UnsignedInt, EXIFPropertySubType.Normal, true, typeof(int[])),
        };
        // constructors
        public EXIFTagNumericArray(ExifTypeDescriptor tdesc, byte[] abValue)
            : base(tdesc, abValue) {
        }
        public EXIFTagNumericArray(ExifTypeDescriptor tdesc, int[] ai)
            : base(tdesc, ai) {
        }
        /// <summary>
        /// every item, packed at the type size
        /// </summary>
        public override int[] Value {
            get { return ExtractNumeric(); }
            set { StoreNumeric(value); }
        }
        public override string ToString() {
            return EXIFTagBase.PrintArray<int>(Value, false);
        }
        public override string Print() {
            return EXIFTagBase.PrintArray<int>(Value, true);
        }
        /// <summary>
        /// The text is split into integers by StringToIntArray and stored through the same packing
        /// the Value setter uses.
        /// </summary>
        public override void FromString(string s) {
            StoreNumeric(EXIFTagBase.StringToIntArray(s, false));
        }
        public override bool Equals(object obj) {
            EXIFTagNumericArray xpn = obj as EXIFTagNumericArray;
            if (xpn == null) return false;
            // The as-cast accepts this class and its subclasses only, so any other object,
            // including a single-number tag holding the same value, gives false.
            return EXIFTagBase.CompareArrays<int>(this.Value, xpn.Value) == ECompare.Equal;
        }
        public override ECompare Comparison(int[] tOther) {
            return CompareArrays<int>(Value, tOther);
        }
        public override int GetHashCode() {
            // Delegates to the base; only Equals is overridden to look at the values.
            return base.GetHashCode();
        }
    }
}
