using System.Drawing.Imaging;
using System.Drawing;


namespace ZenraTra.Imaging {
    /// <summary>
    /// provides means to adjust the transparency and luminosity of an image
    /// </summary>
    public class LuminosityAdjustor {
        // luminosity and transparency factors
        private float fLuminosity = 1.0f;
        /// <summary>
        /// both factors start at 1.0, the identity, so an unset factor leaves that part of the
        /// color untouched.
        /// </summary>
        private float fTransparency = 1.0f;
        /// <summary>
        /// constructor taking luminosity and transparency
        /// </summary>
        /// <param name="fLumen">luminosity factor</param>
        /// <param name="fTrans">transparency factor</param>
        /// <remarks>
        /// <para>a luminosity change is affected by multiplying
        /// each pixel's red, green, and blue values by the factor.  1.0 denotes
        /// unmodified luminosity.  the value is clipped to 255, and may not be
        /// negative.  0.0 yields black.  1.0 yields unmodified luminosity.</para>
        /// <para>a transparency change is affected by multiplying
        /// each pixel's alpha value by the specified factor.  1.0 therefore denotes
        /// no change to transparency.  the value is clipped to 255.</para>
        /// </remarks>
        public LuminosityAdjustor(float fLumen, float fTrans) {
            this.fLuminosity = fLumen;
            this.fTransparency = fTrans;
        }
        /// <summary>
        /// create a Color object by adjusting an existing Color object appropriately
        /// according to the luminosity and transparency settings
        /// </summary>
        /// <param name="clr">source color</param>
        /// <returns>new color value</returns>
        public Color LuminColor(Color clr) {
            // only the upper bound is clipped, and the product is truncated: alpha 200 with factor
            // 1.5 gives 300, which is clipped to 255; alpha 255 with factor 0.5 gives 127.5, which
            // is stored as 127.
            int iTrans = (int) (clr.A * this.fTransparency);
            if (iTrans > 255) iTrans = 255;
            int iRed = (int) (clr.R * this.fLuminosity);
            if (iRed > 255) iRed = 255;
            int iGreen = (int) (clr.G * this.fLuminosity);
            if (iGreen > 255) iGreen = 255;
            int iBlue = (int)(clr.B * this.fLuminosity);
            if (iBlue > 255) iBlue = 255;
            // Color.FromArgb throws ArgumentException for any component outside 0 to 255, so a
            // negative factor that yields a negative component fails here.
            return Color.FromArgb(iTrans, iRed, iGreen, iBlue);
        }

        /// <summary>
        /// a get/set property for the luminosity factor
        /// </summary>
        public float Luminosity {
            get { return fLuminosity; }
            set { fLuminosity = value; }
        }
        /// <summary>
        /// a get/set property for the transparency factor
        /// </summary>
        public float Transparency {
            get { return fTransparency; }
            set { fTransparency = value; }
        }
    }
}
