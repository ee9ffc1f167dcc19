/*
 * Each property builds a new 24 by 24 bitmap on every read, so callers never share an image and
 * nothing is cached between reads.
 */
using System.Drawing;

namespace torneRio
{
    /// <summary>
    /// The components' icons: each a blank 24x24 placeholder bitmap.
    /// </summary>
    public static class Resource1
    {
        public static Bitmap ksnapshot_2 { get { return new Bitmap(24, 24); } }
        public static Bitmap cfd_component_block { get { return new Bitmap(24, 24); } }
        public static Bitmap cfd_component_membrane { get { return new Bitmap(24, 24); } }
        public static Bitmap F_COMPONENTI { get { return new Bitmap(24, 24); } }
        public static Bitmap f_comp_params { get { return new Bitmap(24, 24); } }
        public static Bitmap WIND_SPEED { get { return new Bitmap(24, 24); } }
        public static Bitmap plot_stream_lines { get { return new Bitmap(24, 24); } }
        public static Bitmap stream_timer { get { return new Bitmap(24, 24); } }
    }
}
