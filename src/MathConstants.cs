/*
 * Shares the constant 1 − 1/√2, about 0.2929, computed once at type initialization.
 */
using System;

internal static partial class MathConstants
{
	internal static double OneMinusInverseSqrt2 = 1.0 - 1.0 / Math.Sqrt(2.0);
}
