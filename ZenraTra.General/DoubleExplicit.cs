/*
 * Holds a double as an integer part, a fractional part and a power of ten, so that value =
 * (integer + fraction) * 10^exponent. Split builds the parts with PowerOf10 and Exponentiate,
 * leaving a mantissa whose magnitude is normally in [1, 10). The Value getter and Join reverse
 * this, and every implicit conversion goes through Value. The rounding methods change the parts in
 * place; only RoundEven renormalizes afterwards.
 */
using System;
using System.Diagnostics;

namespace ZenraTra.General
{
    public struct DoubleExplicit
    {
        #region Constructors
        /// <summary>
        /// The parts are stored as given, without normalizing, so the mantissa may lie outside [1,
        /// 10).
        /// </summary>
        public DoubleExplicit(double dint, double dfract, int ipwr)
        {
            dinteger = dint;
            dfraction = dfract;
            ipwr10 = ipwr;
        }
        public DoubleExplicit(double dbl)
        {
            Split(dbl, out dinteger, out dfraction, out ipwr10);
        }
        #endregion
        #region Implicit Operators
        public static implicit operator DoubleExplicit(double dbl)
        {
            return new DoubleExplicit(dbl);
        }
        public static implicit operator DoubleExplicit(float f)
        {
            return new DoubleExplicit(f);
        }
        /// <summary>
        /// Convert.ToInt64 rounds to the nearest integer, with ties going to even, and throws
        /// OverflowException when the value is out of the long range.
        /// </summary>
        public static implicit operator long(DoubleExplicit dblx)
        {
            return Convert.ToInt64(dblx.Value);
        }
        public static implicit operator double(DoubleExplicit dblx)
        {
            return dblx.Value;
        }
        public static implicit operator float(DoubleExplicit dblx)
        {
            return Convert.ToSingle(dblx.Value);
        }
        #endregion
        #region Utility Splitting and Joining
        /// <summary>
        /// Example: 123.45 gives ipwr10 2, d 1.2345, dint 1 and dfract about 0.2345. For -123.45
        /// the cast truncates toward zero, so dint is -1 and dfract about -0.2345, and both parts
        /// carry the sign.
        /// </summary>
        public static void Split(double din, out double dint, out double dfract, out int ipwr10)
        {
            double d = din;
            ipwr10 = PowerOf10(d);
            d /= Exponentiate(ipwr10);
            dint = (int)d;
            dfract = d - dint;
        }
        public static double Join(double dint, double dfract, int ipwr10)
        {
            double d = dint + dfract;
            d *= Exponentiate(ipwr10);
            return d;
        }
        public void Reconvert()
        {
            Reconvert(Value);
        }
        public void Reconvert(double dvalue)
        {
            Split(dvalue, out dinteger, out dfraction, out ipwr10);
        }
        public static int PowerOf10(double d)
        {
            d = Math.Abs(d);
            // Zero and tiny magnitudes return -20, so Split of 0 gives a zero mantissa with
            // exponent -20.
            if (d < 1e-19) return -20;
            // Infinity never falls below 10, so it is reported as 0 and stays in the mantissa.
            if (double.IsInfinity(d)) return 0;
            int ipwr = 0;
            while (d >= 10.0)
            {
                d /= 10.0;
                ++ipwr;
            }
            // Example: 0.05 becomes 0.5 and then 5, which returns -2.
            while (d < 1.0)
            {
                d *= 10.0;
                --ipwr;
            }
            return ipwr;
        }
        #endregion
        #region Instance Properties
        /// <summary>
        /// This tests the mantissa, not the value: 123 is held as 1.23e2, so its fraction is about
        /// 0.23 and this returns false.
        /// </summary>
        public bool IsInteger { get { return dfraction == 0.0; } }
        public double Integer { get { return dinteger; } set { dinteger = value; } }
        public double Fraction { get { return dfraction; } set { dfraction = value; } }
        public double Mantissa
        {
            get { return dinteger + dfraction; }
            set
            {
                var dblxMantissa = new DoubleExplicit(value);
                // Only magnitudes in [1, 10) have exponent 0, so zero throws here as well.
                if (dblxMantissa.Exponent != 0) throw new Exception("DoubleExplicit Mantissa out of range");
                Integer = dblxMantissa.Integer;
                Fraction = dblxMantissa.Fraction;
            }
        }
        public int Exponent { get { return ipwr10; } set { ipwr10 = value; } }
        #endregion
        #region Instance Variables
        double dinteger;
        double dfraction;
        int ipwr10;
        #endregion
        #region Read-only Properties
        public  static double Exponentiate(int iPower10)
        {
            return Math.Pow(10.0, iPower10);
        }
        public  double ExponentMultiplier
        {
            get
            {
                return Exponentiate(ipwr10);
            }
        }
        public double Value
        {
            get { return Mantissa * ExponentMultiplier; }
            set { Reconvert(value); }
        }
        #endregion
        #region Arithmetic

        #region Rounding
        /// <summary>
        /// Rounds the fraction to a multiple of 1/cUnityParts
        /// </summary>
        /// <param name="bForce">If true, then if fraction is non-zero, then it is rounded always</param>
        public void Round(int cUnityParts, bool bForce)
        {
            // Example with cUnityParts 4 and Fraction 0.9: step 0.25, nIndex 3, dtrunc 0.75, trem
            // 0.15, which is at least eps 0.125. dtrunc becomes 1.0, so Integer gains 1 and
            // Fraction becomes 0.
            double fStepSize = 1.0 / cUnityParts;
            int nIndex = (int)(Fraction / fStepSize);
            double dtrunc = fStepSize * nIndex;
            double trem = Math.Abs( Fraction - dtrunc);
            double eps = fStepSize / 2.0;

            // the step and the carry go away from zero, by the sign of the fraction
            if (bForce ? (trem > 0.0) : trem >= eps)
                dtrunc += Math.Sign(Fraction) * fStepSize;
            // The exponent is not touched here, so a carry can leave Integer at 10.
            if (Math.Abs(dtrunc) >= 1.0)
            {
                Integer += Math.Sign(dtrunc);
                dtrunc -= Math.Sign(dtrunc);
            }
            Fraction = dtrunc;
        }

        /// <summary>
        /// "On tie, 0.5, round to even"
        /// </summary>
        public void RoundEven()
        {
            // The parity comes from the low bit of the integer part of the mantissa. Example: 2.5
            // stays 2 and 3.5 becomes 4.
            bool bIsEven = ((long)(Integer) & 0x1) == 0;
            double dMagnitude = Math.Abs(Fraction);
            if(dMagnitude > 0.5 || (dMagnitude == 0.5 && !bIsEven))
                Integer += Math.Sign(Fraction);
            Fraction = 0.0;
            // Renormalizes after a carry, so a mantissa of 10 becomes 1 with the exponent raised
            // by one.
            Reconvert();
        }

        /// <summary>
        /// Rounds the fraction of the mantissa; a carry moves into its integer part
        /// </summary>
        public void Round10(int cUnityParts, bool bForce)
        {
            if (Mantissa == 0.0) return;
            double theValue = Value;
            double i = Integer;
            // Integer is set to 1.0 during Round, so any carry it adds can be read as Integer -
            // 1.0 and applied to the saved integer part.
            Integer = 1.0;
            Round(cUnityParts, bForce);
            Integer = i + (Integer - 1.0);
            if(theValue != Value)
                Trace.WriteLine(String.Format("TimeHelper.Round10: in {0}, out {1}", theValue, Value));
        }
        #endregion

        #endregion
        #region Overrides of Object
        public override string ToString()
        {
            return Value.ToString();
        }
        #endregion
    }
}
