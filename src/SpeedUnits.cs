namespace torneRio
{
    /// <summary>
    /// Factors from the wind speed units of the converter's list to m/s.
    /// </summary>
    public static class SpeedUnits
    {
        const double mile = 1609.344;
        const double hour = 3600.0;

        /// <summary>
        /// Any text other than "m/s", "m/h", "km/h", "mps" (miles per second) and "mph" gives 1.
        /// </summary>
        public static double convert_to_m_x_s(string units)
        {
            switch (units)
            {
                case "m/h": return 1.0 / hour;
                case "km/h": return 1000.0 / hour;
                case "mps": return mile;
                case "mph": return mile / hour;
            }
            return 1.0;
        }
    }
}
