using System;
using System.Globalization;

namespace ZenraTra.Imaging {
    /// <summary>
    /// represents date-time string tags in the EXIF layout "yyyy:MM:dd HH:mm:ss"
    /// </summary>
    public class EXIFTagDateTime : EXIFTagTyped<DateTime> {
        // creator support
        private static EXIFTagBase.DelegateCreateByData dlgCreateData = new DelegateCreateByData(
            (tdesc, abValue) => { return new EXIFTagDateTime(tdesc, abValue); });
        private static EXIFTagBase.DelegateCreateByValue dlgCreateValue = new DelegateCreateByValue(
            (tdesc, oValue) => { return new EXIFTagDateTime(tdesc, (DateTime)oValue); });
        /// <summary>
        /// registers the tag object creators of this class
        /// </summary>
        internal static void Register() {
            RegisterCreators(atgt, dlgCreateData, dlgCreateValue);
        }
        private static EXIFTagBase.TypeTag[] atgt = { 
            new EXIFTagBase.TypeTag(EXIFPropertyTypes.String, EXIFPropertySubType.StringDate, false, typeof(DateTime)),
        };
        // constructors
        public EXIFTagDateTime(ExifTypeDescriptor tdesc, byte[] abValue)
            : base(tdesc, abValue) {
        }
        public EXIFTagDateTime(ExifTypeDescriptor tdesc, DateTime dt)
            : base(tdesc, dt) {
        }
        /// <summary>
        /// text that is not an EXIF date, such as a blank one, reads as DateVoid
        /// </summary>
        public override DateTime Value {
            get {
                DateTime dt;
                if (!DateTime.TryParseExact(ValueString, "yyyy:MM:dd HH:mm:ss",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)) {
                    dt = DateVoid;
                }
                return dt;
            }
            set {
                // stored NUL-terminated, as an EXIF ASCII value is
                ValueString = EXIFTaggedImage.DateStringFromDateTime(value) + "\0";
            }
        }
        /// <summary>
        /// the string is read as ValidEntry reads a date, in the current culture
        /// </summary>
        public override void FromString(string s) {
            Value = Convert.ToDateTime(s);
        }
        /// <summary>
        /// the date text as the file holds it
        /// </summary>
        public override string Print() {
            return ValueString;
        }
        public override ECompare Comparison(DateTime tOther) {
            int iCmp = Value.CompareTo(tOther);
            if (iCmp != 0) return (iCmp < 0) ? ECompare.Low : ECompare.High;
            return ECompare.Equal;
        }
    }
}
