using System;

namespace ZenraTra.Imaging {
    /// <summary>
    /// represents undefined tags as unspecified byte arrays
    /// </summary>
    public class EXIFTagBytes : EXIFTagTyped<byte[]> {
        // creator support
        private static EXIFTagBase.DelegateCreateByData dlgCreateData = new DelegateCreateByData(
            (tdesc, abValue) => { return new EXIFTagBytes(tdesc, abValue); });
        /// <summary>
        /// CreationHelper has already matched oValue against byte[], so the cast only ever sees
        /// byte[] or null; null leaves the tag without data.
        /// </summary>
        private static EXIFTagBase.DelegateCreateByValue dlgCreateValue = new DelegateCreateByValue(
            (tdesc, oValue) => { return new EXIFTagBytes(tdesc, (byte[])oValue); });
        /// <summary>
        /// registers the tag object creators of this class
        /// </summary>
        internal static void Register() {
            RegisterCreators(atgt, dlgCreateData, dlgCreateValue);
        }
        /// <summary>
        /// these three signatures are claimed by this class alone; registering any of them from
        /// another class throws.
        /// </summary>
        private static EXIFTagBase.TypeTag[] atgt = { 
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.Undefined, EXIFPropertySubType.Normal, false, typeof(byte[])),
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.Undefined, EXIFPropertySubType.Normal, true, typeof(byte[])),
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.Undefined, EXIFPropertySubType.StringAllowed, false, typeof(byte[])),
        };
        // constructors
        public EXIFTagBytes(ExifTypeDescriptor tdesc, byte[] abValue)
            : base(tdesc, abValue) {
        }
        /// <summary>
        /// returns a COPY of the data structure
        /// </summary>
        public override byte[] Value { 
            // this returns a copy, so changing the returned array does not change the tag.
            get { return this.Data; }
            set { this.Data = value; } 
        }
        public override string ToString() {
            // ToString separates values with spaces, while Print below separates them with commas.
            return EXIFTagBase.PrintArray<byte>(Value, false);
        }
        public override string Print() {
            return EXIFTagBase.PrintArray<byte>(Value, true);
        }
        public override void FromString(string s) {
            // values are decimal; an invalid string stores an empty array, while a value above 255
            // throws OverflowException.
            Data = EXIFTagBase.StringToNumericArray<byte>(s);
        }
        /// <summary>
        /// verify that we can use a supplied string to at least convert into a non-empty
        /// byte array
        /// </summary>
        /// <param name="s">string representation</param>
        /// <returns>true if correct</returns>
        public static bool VerifyString(string s) {
            bool bRet = false;
            try {
                byte[] abRet = EXIFTagBase.StringToNumericArray<byte>(s);
                // the catch also turns the overflow from a value above 255 into false.
                bRet = (abRet != null && abRet.Length > 0);
            } catch { }
            return bRet;
        }
        /// <summary>
        /// compares to another object for complete equality
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) return false;
            EXIFTagBytes xpb = obj as EXIFTagBytes;
            if (xpb == null) return false;
            // tags of different lengths compare as Invalid and so are unequal; the descriptors are
            // not compared.
            return EXIFTagBase.CompareArrays<byte>(this.Value, xpb.Value) == ECompare.Equal;
        }
        /// <summary>
        /// a comparison with an arbitrary byte array
        /// </summary>
        /// <param name="tOther">object to be compred</param>
        /// <returns>low/high/equal/invalid result</returns>
        public override ECompare Comparison(byte[] tOther) {
            return CompareArrays<byte>(Value, tOther);
        }
        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }
}
