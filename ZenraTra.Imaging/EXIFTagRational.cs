namespace ZenraTra.Imaging {
    /// <summary>
    /// provides support for EXIF tags which contain a single rational value
    /// </summary>
    public class EXIFTagRational : EXIFTagTyped<EXIFRational> {
        // creator support
        private static EXIFTagBase.DelegateCreateByData dlgCreateData = new DelegateCreateByData(
            (tdesc, abValue) => { return new EXIFTagRational(tdesc, abValue); });
        private static EXIFTagBase.DelegateCreateByValue dlgCreateValue = new DelegateCreateByValue(
            (tdesc, oValue) => { return new EXIFTagRational(tdesc, (EXIFRational)oValue); });
        /// <summary>
        /// registers the tag object creators of this class
        /// </summary>
        internal static void Register() {
            RegisterCreators(atgt, dlgCreateData, dlgCreateValue);
        }
        private static EXIFTagBase.TypeTag[] atgt = { 
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.UnsignedRational, EXIFPropertySubType.Normal, false, typeof(EXIFRational)),
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.SignedRational, EXIFPropertySubType.Normal, false, typeof(EXIFRational)),
        };
        // constructors
        public EXIFTagRational(ExifTypeDescriptor tdesc, byte[] abValue)
            : base(tdesc, abValue) {
        }
        public EXIFTagRational(ExifTypeDescriptor tdesc, EXIFRational rat)
            : base(tdesc, rat) {
        }
        public override EXIFRational Value {
            get { return ExtractRationals()[0]; }
            set { StoreRationals(new EXIFRational[] { value }); }
        }
        public override string Print() {
            return Value.Print();
        }
        /// <summary>
        /// reads "n" or "n/m"
        /// </summary>
        public override void FromString(string s) {
            EXIFRational rat;
            ImagingHelper.GetRat(s, out rat);
            Value = rat;
        }
        /// <summary>
        /// a comparison by the value of the fractions
        /// </summary>
        public override ECompare Comparison(EXIFRational tOther) {
            return CompareArrays<float>(new float[] { Value.ToFloat() }, new float[] { tOther.ToFloat() });
        }
    }
}
