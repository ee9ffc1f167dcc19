using System.Collections.Generic;

namespace torneRio
{
    /// <summary>
    /// A point of the wind profile: height H in model units, speed vb in m/s.
    /// </summary>
    public class WindProfilePoint
    {
        public double H;
        public double vb;

        public WindProfilePoint(double h, double v)
        {
            H = h;
            vb = v;
        }
    }

    /// <summary>
    /// Air density, reference speed (m/s), wind direction and the profile points, lowest first.
    /// </summary>
    public class WindProfile
    {
        public double rho = 1.25;
        public double wind_vb;
        public double angle_degrees;
        public List<WindProfilePoint> mProfile = new List<WindProfilePoint>();
    }

    /// <summary>
    /// Margins of the tunnel box around the models, in model units, and the wind profile.
    /// </summary>
    public class WindTunnel
    {
        public double front = 50;
        public double back = 150;
        public double side = 50;
        public double top = 50;
        public double bottom = 0;
        public WindProfile mProfile = new WindProfile();

        public double Front_meters() { return front * RhinoUnits.user_to_meter(); }
        public double Back_meters() { return back * RhinoUnits.user_to_meter(); }
        public double Side_meters() { return side * RhinoUnits.user_to_meter(); }
        public double Top_meters() { return top * RhinoUnits.user_to_meter(); }
        public double Bottom_meters() { return bottom * RhinoUnits.user_to_meter(); }
    }
}
