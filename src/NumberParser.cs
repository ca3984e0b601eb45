/*
 * Parses text as a double using current-culture rules; the second overload also requires an
 * inclusive range and shows msg on failure. Both set r to 0 when returning false.
 */
using System;

namespace JallaRex
{
    public static class NumberParser
    {
        public static bool toDouble(string s, out double r) {
            if(Double.TryParse(s, out r)) {
                return true;
            }
            r = 0.0;
            return false;
        }
        public static bool toDouble(string s, out double r, double min, double max, string msg) {
            if(Double.TryParse(s, out r) && r >= min && r <= max) {
                return true;
            }
            r = 0.0;
            System.Windows.Forms.MessageBox.Show(msg);
            return false;
        }
    }
}
