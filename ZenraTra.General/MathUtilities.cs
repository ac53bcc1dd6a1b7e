/*
 * Static numeric helpers: a normal probability density, a logistic sigmoid, ratio-based
 * approximate equality for double and float, and root, power, logarithm and exponent helpers built
 * on natural logarithms or Math.Pow, with the float versions casting double results back to float.
 */
using System;

namespace ZenraTra.General
{
  /// <summary>
  /// Summary of MathUtilities.
  /// </summary>
  public static class MathUtilities
  {
    /// <summary>
    /// NormalDist
    /// </summary>
    /// <param name="rX">double</param>
    /// <param name="rMean">double</param>
    /// <param name="rSD">double</param>
    /// <returns>double</returns>
    public static double NormalDist(double rX, double rMean, double rSD)
    {
      // Normal density as rLead times exp(-z²/2), where z = (rX - rMean) / rSD; rX 0, rMean 0 and
      // rSD 1 give about 0.3989.
      double rLead = 1 / (rSD * Math.Sqrt(2 * Math.PI));
      double rPart = (rX - rMean) / rSD;
      rPart *= rPart;
      rPart /= -2;
      rPart = Math.Exp(rPart);
      return rLead * rPart;
    }

    public static double Sigmoid(double dVal)
    {
      return 1d / (1d + Math.Exp(-dVal));
    }

    public static bool Equal(double d1, double d2)
    {
      return Equal(d1, d2, 1e-6);
    }

    public static bool Equal(double d1, double d2, double dMinDiff)
    {
      if (d1 == d2) return true;
      // Divides the smaller value by the larger one and tests how far that ratio is from one; 1.0
      // against 1.0000005 leaves a gap of 5e-7, which is under the default 1e-6.
      if (d1 < d2) d1 = d1 / d2; else d1 = d2 / d1;
      return (Math.Abs(1.0d - d1) < dMinDiff);
    }

    public static bool Equal(float f1, float f2)
    {
      return Equal(f1, f2, 1e-6);
    }

    public static bool Equal(float f1, float f2, double dMinDiff)
    {
      if (f1 == f2) return true;
      if (f1 < f2) f1 = f1 / f2; else f1 = f2 / f1;
      return (Math.Abs(1.0f - f1) < dMinDiff);
    }

    public static float NthRoot(float fValue, float fPwr)
    {
      // Root as exp(ln(v) / p), so v 8 and p 3 give 2.
      double lg = Math.Log(fValue);
      lg /= fPwr;
      return (float)Math.Exp(lg);
    }

    public static float ToPower(float fValue, float fPwr)
    {
      return (float)Math.Pow(fValue, fPwr);
    }

    public static float ToLogDirect(float fValue, float fPwr)
    {
      // Change of base, so 8 in base 2 gives 3.
      double dLogPwr = Math.Log(fPwr);
      double dLogVal = Math.Log(fValue);
      double dLogDirect = dLogVal / dLogPwr;
      return (float)dLogDirect;
    }

    public static float ToLog(float fValue, float fPwr)
    {
      return (float)Math.Log(fValue, fPwr);
    }

    public static float ToExp(float fValue, float fPwr)
    {
      // Raises fPwr to the power fValue as exp(ln(fPwr) * fValue), so fValue 3 and fPwr 2 give 8.
      double fLogPwr = Math.Log(fPwr);
      double fExp = Math.Exp(fLogPwr * fValue);
      return (float)fExp;
    }
  }
}
