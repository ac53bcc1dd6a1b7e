namespace ZenraTra.Imaging {
    /// <summary>
    /// EXIF property data types, valued as PropertyItem.Type gives them
    /// </summary>
    public enum EXIFPropertyTypes {
        UnsignedByte = 1,
        String = 2,
        Short = 3,
        UnsignedInt = 4,
        UnsignedRational = 5,
        SignedByte = 6,
        Undefined = 7,
        SignedInt = 9,
        SignedRational = 10,
        /// <summary>
        /// GDI+ has no code for a signed character, so this value is carried by no file
        /// </summary>
        SignedChar = 256
    }
    /// <summary>
    /// refinements of a property type, telling how its data is to be read
    /// </summary>
    public enum EXIFPropertySubType {
        Normal = 0,
        ShortOrLong,
        StringAllowed,
        StringDate,
        MultiByteString,
        UnicodeString
    }
}
