// Stand-in for RhinoCommon (Rhino's API): numeric constants and helpers.
using System;

namespace Rhino
{
  /// <summary>
  /// All values in this stub are fixed constants; nothing is read from a running Rhino.
  /// </summary>
  public static class RhinoMath
  {
    public const double UnsetValue = -1.23432101234321E+308;
    public const double ZeroTolerance = 2.3283064365386963E-10;
    public const double SqrtEpsilon = 1.490116119385000000e-8;
    public const double DefaultAngleTolerance = Math.PI / 180.0;
    public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsInfinity(x) && !double.IsNaN(x);
    public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
    public static double Clamp(double value, double bound1, double bound2) => Math.Max(Math.Min(bound1, bound2), Math.Min(value, Math.Max(bound1, bound2)));
    /// <summary>The factor from one unit system to another (length).</summary>
    public static double UnitScale(UnitSystem from, UnitSystem to) => MetersPerUnit(from) / MetersPerUnit(to);
    static double MetersPerUnit(UnitSystem u)
    {
      switch (u)
      {
        case UnitSystem.Microns: return 1e-6;
        case UnitSystem.Millimeters: return 0.001;
        case UnitSystem.Centimeters: return 0.01;
        case UnitSystem.Decimeters: return 0.1;
        case UnitSystem.Meters: return 1.0;
        case UnitSystem.Dekameters: return 10.0;
        case UnitSystem.Hectometers: return 100.0;
        case UnitSystem.Kilometers: return 1000.0;
        case UnitSystem.Megameters: return 1e6;
        case UnitSystem.Gigameters: return 1e9;
        case UnitSystem.Nanometers: return 1e-9;
        case UnitSystem.Angstroms: return 1e-10;
        case UnitSystem.Microinches: return 2.54e-8;
        case UnitSystem.Mils: return 2.54e-5;
        case UnitSystem.Inches: return 0.0254;
        case UnitSystem.Feet: return 0.3048;
        case UnitSystem.Yards: return 0.9144;
        case UnitSystem.Miles: return 1609.344;
        case UnitSystem.PrinterPoints: return 0.0254 / 72.0;
        case UnitSystem.PrinterPicas: return 0.0254 / 6.0;
        case UnitSystem.NauticalMiles: return 1852.0;
        case UnitSystem.AstronomicalUnits: return 1.495978707e11;
        case UnitSystem.LightYears: return 9.4607304725808e15;
        case UnitSystem.Parsecs: return 3.08567758e16;
        default: return 1.0;
      }
    }
  }
}
