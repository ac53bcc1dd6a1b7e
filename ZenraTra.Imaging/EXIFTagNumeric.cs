using System;
using System.Drawing.Imaging;


namespace ZenraTra.Imaging {
    /// <summary>
    /// provides support for EXIF tags which contain a single numeric value
    /// </summary>
    public class EXIFTagNumeric : EXIFTagTyped<int> {
        // creator support
        private static EXIFTagBase.DelegateCreateByData dlgCreateData = new DelegateCreateByData(
            (tdesc, abval) => { return new EXIFTagNumeric(tdesc, abval); });
        /// <summary>
        /// unboxing needs a boxed int exactly; a null value passes CreationHelper's type check and
        /// throws here.
        /// </summary>
        private static EXIFTagBase.DelegateCreateByValue dlgCreateValue = new DelegateCreateByValue(
            (tdesc, oval) => { return new EXIFTagNumeric(tdesc, (int)oval); });
        /// <summary>
        /// registers the tag object creators of this class
        /// </summary>
        internal static void Register() {
            RegisterCreators(atgt, dlgCreateData, dlgCreateValue);
        }
        /// <summary>
        /// every signature is scalar; a tag whose count exceeds one needs another class.
        /// </summary>
        private static EXIFTagBase.TypeTag[] atgt = { 
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.Short, EXIFPropertySubType.Normal, false, typeof(int)),
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.SignedByte, EXIFPropertySubType.Normal, false, typeof(int)),
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.SignedChar, EXIFPropertySubType.Normal, false, typeof(int)),
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.SignedInt, EXIFPropertySubType.Normal, false, typeof(int)),
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.UnsignedByte, EXIFPropertySubType.Normal, false, typeof(int)),
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.UnsignedInt, EXIFPropertySubType.Normal, false, typeof(int)),
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.Short, EXIFPropertySubType.ShortOrLong, false, typeof(int)),
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.UnsignedInt, EXIFPropertySubType.ShortOrLong, false, typeof(int)),
        };

        // constructors
        public EXIFTagNumeric(ExifTypeDescriptor tdesc, byte[] abValue)
            : base(tdesc, abValue) {
        }
        public EXIFTagNumeric(ExifTypeDescriptor tdesc, int i)
            : base(tdesc, i) {
        }
        // numeric extraction and reconstruction methods
        public override int Value {
            get {
                // only the first item is returned, and with no data this throws.
                int[] aiv = ExtractNumeric();
                return aiv[0];
            }
            set {
                // the setter replaces all data with one item packed at the type size: 70000 stored
                // in a 2-byte Short keeps only the low bytes, 0x1170, which reads back as 4464.
                int[] aix = { value };
                StoreNumeric(aix);
            }
        }
        public override string Print() {
            return Value.ToString();
        }
        public override void FromString(string s) {
            // an invalid string stores empty data without throwing, and when several values are
            // given, all of them are stored.
            int[] ai = EXIFTagBase.StringToIntArray(s, false);
            StoreNumeric(ai);
        }
        /// <summary>
        /// verify that we can use a supplied string to at least convert into an integer array
        /// of size 1
        /// </summary>
        /// <param name="s">string representation</param>
        /// <returns>true if correct</returns>
        public static bool VerifyString(string s) {
            bool bRet = false;
            try {
                int[] aiRet = EXIFTagBase.StringToIntArray(s, false);
                // exactly one value is required; extra values fail here even though FromString
                // accepts them.
                bRet = (aiRet != null && aiRet.Length == 1);
            } catch { }
            return bRet;
        }
        /// <summary>
        /// a comparison with another numeric field value
        /// </summary>
        /// <param name="tOther">object to be compred</param>
        /// <returns>low/high/equal/invalid result</returns>
        public override ECompare Comparison(int tOther) {
            int iValue = Value;
            if (iValue != tOther) {
                return (iValue < tOther) ? ECompare.Low : ECompare.High;
            }
            return ECompare.Equal;
        }

    }
}
