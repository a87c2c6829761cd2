/*
 * Exposes one static, writable padding value, 1 by default, for GUI code.
 */
using Gtk;

namespace sacd_extract_GUI {
    public static class GUI {
        public static uint Padding = 1;
    }
}
