using Rhino;

namespace torneRio
{
    /// <summary>
    /// Scale between the active document's model units and meters.
    /// </summary>
    public static class RhinoUnits
    {
        public static double user_to_meter()
        {
            return RhinoMath.UnitScale(RhinoDoc.ActiveDoc.ModelUnitSystem, UnitSystem.Meters);
        }
        public static double meter_to_user()
        {
            return 1.0 / user_to_meter();
        }
    }
}
