/*
 * Provides a static relay that passes EXIF messages and exceptions to an optional
 * FormatableMonitor, a dictionary keyed by known EXIF ID codes, and a rational-number struct
 * stored as two 32-bit little-endian integers. The struct reads the numerator and then the
 * denominator from a byte buffer and reduces the result. It can write itself back to bytes, or
 * format and convert the ratio.
 */
using System;

using System.Collections.Generic;

using ZenraTra.General;

namespace ZenraTra.Imaging
{
    public static class EXIFMonitor
    {
        /// <summary>
        /// This is shared by all callers. While it is null, every Message and Exception call
        /// returns without doing anything.
        /// </summary>
        static FormatableMonitor mntr;

        public static FormatableMonitor Monitor
        {
            get { return EXIFMonitor.mntr; }
            set { EXIFMonitor.mntr = value; }
        }
  
        public static void Message(string sMsg)
        {
            if(null == mntr) { return; }
            mntr.Message(sMsg);
        }

        public static void Exception(FormatableException fmtex)
        {
            if(null == mntr) { return; }
            mntr.Exception(fmtex);
        }
        public static void Message(string sFmt, params object[] args)
        {
            if(null == mntr) { return; }
            mntr.Message(sFmt, args);
        }
    }

    /// catalogues the types of exif data we save for later read back
    public class EXIFDescriptorTable : Dictionary<ZenraTra.Imaging.KnownEXIFIDCodes, ZenraTra.Imaging.ExifTypeDescriptor>
    {
        public EXIFDescriptorTable()
        {
        }
    }

    /// <summary>
    /// This class is the object type for rational numbers used by exif
    /// </summary>
    public struct EXIFRational
    {
        public int Numerator;
        public int Denominator;

        /// <summary>
        /// This is the numerator's 4 bytes followed by the denominator's 4 bytes, which matches the
        /// length that ToByteArray produces.
        /// </summary>
        public static int SizeInBytes
        {
            get { return 8; }
        }

        public EXIFRational(int iNumerator, int iDenominator)
        {
            this.Numerator  = iNumerator;
            this.Denominator = iDenominator;
        }

        public EXIFRational(EXIFRational exrat)
        {
            this.Numerator = exrat.Numerator;
            this.Denominator = exrat.Denominator;
        }

        public EXIFRational(byte[] data) : this(data, 0) { }

        public EXIFRational(byte[] data, int ofs)
        {
            Denominator = 0;
            Numerator   = 0;
    
            // A buffer too short past ofs leaves both fields at zero; for example 7 bytes at
            // offset 0 gives 0/0, which ToString prints as "N/A".
            if (data.Length >= ofs + SizeInBytes)
            {
                // The bytes are read little-endian, so 01 00 00 00 yields 1.
                Numerator = data[ofs + 0];
                Numerator |= data[ofs + 0 + 1] << 8;
                Numerator |= data[ofs + 0 + 2] << 16;
                Numerator |= data[ofs + 0 + 3] << 24;
    
                Denominator = data[ofs + 0 + 4];
                Denominator |= data[ofs + 0 + 4 + 1] << 8;
                Denominator |= data[ofs + 0 + 4 + 2] << 16;
                Denominator |= data[ofs + 0 + 4 + 3] << 24;
            }
            Reduce();

        }

        public byte[] ToByteArray()
        {
            int[] arValues = { Numerator, Denominator };
            byte[] arBytes = new byte[arValues.Length * 4];
            for(int ndx = 0; ndx < arValues.Length; ndx++)
            {
                int iValue = arValues[ndx];
                int iOfs   = ndx * 4;
                for(int i = 0; i < 4; i++)
                {
                    // The low byte is written first, so 258 becomes 02 01 00 00, the same order
                    // that the byte constructor reads.
                    arBytes[iOfs + i] = (byte)(iValue & 255);
                    iValue >>= 8;

                }

            }
    
            return arBytes;
        }

        public override string ToString()
        {
            string s;
            if (Denominator == 0)
                s = "N/A";
            else
                s = string.Format(@"{0}/{1}", Numerator, Denominator);
    
            return s;
        }

        public float ToFloat()
        {
            float f = 0.0f;
            
            try
            {
               f = (float)Numerator / (float)Denominator;
            }
            catch
            {
                f = float.NaN;
            }
    
            return f;
        }

        public string Print()
        {
           // For example, 1/4 prints as "1/4 (0.25)".
           return String.Format("{0} ({1})", ToString(), ToFloat());
        }

        /// <summary>
        /// Reduces only when the smaller value divides the larger exactly, and returns true when it
        /// does. For example, 3/12 is flipped, 12/3=4 checks out, and it becomes 1/4; 5/5 becomes
        /// 1/1; 4/6 stays unchanged.
        /// </summary>
        public bool Reduce()
        {
            bool bFlipped = (Numerator < Denominator);

            int Min = (bFlipped ? Numerator : Denominator);
            int Max = bFlipped ? Denominator : Numerator;
            bool bRet = false;
            // A smaller value of zero or below leaves the fraction unchanged, which also keeps the
            // division below from dividing by zero.
            if (Min > 0)
            {
                int iMulOfMin = Max / Min;
                int iTest = iMulOfMin * Min;
                if (iTest == Max)
                {
                    Max /= Min;
                    Min = 1;
                    Numerator = (bFlipped ? Min : Max);
                    Denominator = (bFlipped ? Max : Min);
                    bRet = true;
                }
            }
             
            return bRet;
        }
    }
}
