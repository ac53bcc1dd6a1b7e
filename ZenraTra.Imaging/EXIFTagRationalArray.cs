using System;

namespace ZenraTra.Imaging {
    /// <summary>
    /// provides support for EXIF tags which contain several rational values
    /// </summary>
    public class EXIFTagRationalArray : EXIFTagTyped<EXIFRational[]> {
        // creator support
        private static EXIFTagBase.DelegateCreateByData dlgCreateData = new DelegateCreateByData(
            (tdesc, abValue) => { return new EXIFTagRationalArray(tdesc, abValue); });
        private static EXIFTagBase.DelegateCreateByValue dlgCreateValue = new DelegateCreateByValue(
            (tdesc, oValue) => { return new EXIFTagRationalArray(tdesc, (EXIFRational[])oValue); });
        /// <summary>
        /// registers the tag object creators of this class
        /// </summary>
        internal static void Register() {
            RegisterCreators(atgt, dlgCreateData, dlgCreateValue);
        }
        private static EXIFTagBase.TypeTag[] atgt = { 
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.UnsignedRational, EXIFPropertySubType.Normal, true, typeof(EXIFRational[])),
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.SignedRational, EXIFPropertySubType.Normal, true, typeof(EXIFRational[])),
        };
        // constructors
        public EXIFTagRationalArray(ExifTypeDescriptor tdesc, byte[] abValue)
            : base(tdesc, abValue) {
        }
        public EXIFTagRationalArray(ExifTypeDescriptor tdesc, EXIFRational[] arat)
            : base(tdesc, arat) {
        }
        /// <summary>
        /// the number of values is the descriptor's count, both ways
        /// </summary>
        public override EXIFRational[] Value {
            get { return ExtractRationals(); }
            set { StoreRationals(value); }
        }
        public override string ToString() {
            return EXIFTagBase.PrintArray<EXIFRational>(Value, false);
        }
        public override string Print() {
            return EXIFTagBase.PrintArray<EXIFRational>(Value, true);
        }
        /// <summary>
        /// reads fractions "n/m" separated by spaces
        /// </summary>
        public override void FromString(string s) {
            EXIFRational[] arat;
            ImagingHelper.ScanRats(s, out arat);
            Value = arat;
        }
        public override bool Equals(object obj) {
            EXIFTagRationalArray xpr = obj as EXIFTagRationalArray;
            if (xpr == null) return false;
            return Comparison(xpr.Value) == ECompare.Equal;
        }
        /// <summary>
        /// a comparison by the value of the fractions, in order
        /// </summary>
        public override ECompare Comparison(EXIFRational[] tOther) {
            return CompareArrays<float>(Array.ConvertAll(Value, rat => rat.ToFloat()),
                Array.ConvertAll(tOther, rat => rat.ToFloat()));
        }
        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }
}
