using System.Drawing.Imaging;

namespace ZenraTra.Imaging {
    /// <summary>
    /// base of the string tag classes, whose value is the text of the tag
    /// </summary>
    public abstract class EXIFTagStringBase : EXIFTagTyped<string> {
        // constructors
        protected EXIFTagStringBase(ExifTypeDescriptor tdesc, byte[] abValue)
            : base(tdesc, abValue) {
        }
        protected EXIFTagStringBase(ExifTypeDescriptor tdesc, string s)
            : base(tdesc, s) {
        }
        /// <summary>
        /// the text up to its NUL, through the encoder that EXIFTagTyped picks for the subtype:
        /// ASCII, or UTF-16LE for a UnicodeString. A Normal string's NUL is added by
        /// CreatePropertyItem.
        /// </summary>
        public override string Value {
            get { return ValueString; }
            set { ValueString = value; }
        }
        public override string Print() {
            return Value;
        }
        public override void FromString(string s) {
            Value = s;
        }
        /// <summary>
        /// a case-insensitive comparison with another text
        /// </summary>
        /// <param name="tOther">text to be compared</param>
        /// <returns>low/high/equal result</returns>
        public override ECompare Comparison(string tOther) {
            return CompareStrings(Value, tOther);
        }
        /// <summary>
        /// the text is encoded afresh, and a Normal string gets its NUL
        /// </summary>
        public override PropertyItem CreatePropertyItem() {
            return EXIFTaggedImage.CreatePropertyItem(this);
        }
    }
}
