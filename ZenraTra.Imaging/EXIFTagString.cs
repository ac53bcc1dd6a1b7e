namespace ZenraTra.Imaging {
    /// <summary>
    /// represents ASCII string tags: the text up to its NUL
    /// </summary>
    public class EXIFTagString : EXIFTagStringBase {
        // creator support
        private static EXIFTagBase.DelegateCreateByData dlgCreateData = new DelegateCreateByData(
            (tdesc, abValue) => { return new EXIFTagString(tdesc, abValue); });
        private static EXIFTagBase.DelegateCreateByValue dlgCreateValue = new DelegateCreateByValue(
            (tdesc, oValue) => { return new EXIFTagString(tdesc, (string)oValue); });
        /// <summary>
        /// registers the tag object creators of this class
        /// </summary>
        internal static void Register() {
            RegisterCreators(atgt, dlgCreateData, dlgCreateValue);
        }
        private static EXIFTagBase.TypeTag[] atgt = { 
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.String, EXIFPropertySubType.Normal, false, typeof(string)),
        };
        // constructors
        public EXIFTagString(ExifTypeDescriptor tdesc, byte[] abValue)
            : base(tdesc, abValue) {
        }
        public EXIFTagString(ExifTypeDescriptor tdesc, string s)
            : base(tdesc, s) {
        }
    }
}
