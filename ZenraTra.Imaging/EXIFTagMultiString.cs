using System.Drawing.Imaging;
using System.Linq;
using System.Text;

namespace ZenraTra.Imaging {
    /// <summary>
    /// represents undefined tags holding text behind an 8-byte character code, such as
    /// UserComment
    /// </summary>
    public class EXIFTagMultiString : EXIFTagStringBase {
        // creator support
        private static EXIFTagBase.DelegateCreateByData dlgCreateData = new DelegateCreateByData(
            (tdesc, abValue) => { return new EXIFTagMultiString(tdesc, abValue); });
        private static EXIFTagBase.DelegateCreateByValue dlgCreateValue = new DelegateCreateByValue(
            (tdesc, oValue) => { return new EXIFTagMultiString(tdesc, (string)oValue); });
        /// <summary>
        /// registers the tag object creators of this class
        /// </summary>
        internal static void Register() {
            RegisterCreators(atgt, dlgCreateData, dlgCreateValue);
        }
        private static EXIFTagBase.TypeTag[] atgt = { 
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.Undefined, EXIFPropertySubType.MultiByteString, false, typeof(string)),
        };
        // character codes
        private const int cbCode = 8;
        private const string sCodeAscii = "ASCII\0\0\0";
        private const string sCodeUnicode = "UNICODE\0";
        // constructors
        public EXIFTagMultiString(ExifTypeDescriptor tdesc, byte[] abValue)
            : base(tdesc, abValue) {
        }
        public EXIFTagMultiString(ExifTypeDescriptor tdesc, string s)
            : base(tdesc, s) {
        }
        /// <summary>
        /// the text after the character code, up to its NUL. UNICODE text is read as UTF-16LE,
        /// any other code as ASCII; text is written as ASCII unless it needs Unicode.
        /// </summary>
        public override string Value {
            get {
                byte[] ab = Data;
                if (ab == null) return null;
                if (ab.Length <= cbCode) return string.Empty;
                Encoding enc = (Encoding.ASCII.GetString(ab, 0, cbCode) == sCodeUnicode) ?
                    Encoding.Unicode : Encoding.ASCII;
                string s = enc.GetString(ab, cbCode, ab.Length - cbCode);
                int ix = s.IndexOf('\0');
                return (ix >= 0) ? s.Substring(0, ix) : s;
            }
            set {
                if (value == null) {
                    Data = null; return;
                }
                bool bAscii = value.All(ch => ch < 0x80);
                Encoding enc = bAscii ? Encoding.ASCII : Encoding.Unicode;
                string sCode = bAscii ? sCodeAscii : sCodeUnicode;
                Data = Encoding.ASCII.GetBytes(sCode).Concat(enc.GetBytes(value)).ToArray();
            }
        }
        /// <summary>
        /// the character code is part of the data, so the data goes out as it stands
        /// </summary>
        public override PropertyItem CreatePropertyItem() {
            return EXIFTaggedImage.CreatePropertyItem((int)Type, (int)Code, Data);
        }
    }
}
