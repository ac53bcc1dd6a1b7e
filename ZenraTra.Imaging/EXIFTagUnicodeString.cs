namespace ZenraTra.Imaging {
    /// <summary>
    /// represents the UTF-16LE string tags stored as bytes, such as the XP tags
    /// </summary>
    public class EXIFTagUnicodeString : EXIFTagStringBase {
        // creator support
        private static EXIFTagBase.DelegateCreateByData dlgCreateData = new DelegateCreateByData(
            (tdesc, abValue) => { return new EXIFTagUnicodeString(tdesc, abValue); });
        private static EXIFTagBase.DelegateCreateByValue dlgCreateValue = new DelegateCreateByValue(
            (tdesc, oValue) => { return new EXIFTagUnicodeString(tdesc, (string)oValue); });
        /// <summary>
        /// registers the tag object creators of this class
        /// </summary>
        internal static void Register() {
            RegisterCreators(atgt, dlgCreateData, dlgCreateValue);
        }
        private static EXIFTagBase.TypeTag[] atgt = { 
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.UnsignedByte, EXIFPropertySubType.UnicodeString, false, typeof(string)),
        };
        // constructors
        public EXIFTagUnicodeString(ExifTypeDescriptor tdesc, byte[] abValue)
            : base(tdesc, abValue) {
        }
        public EXIFTagUnicodeString(ExifTypeDescriptor tdesc, string s)
            : base(tdesc, s) {
        }
    }
}
