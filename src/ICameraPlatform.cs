/*
 * Contract for finding windows by name, reading the foreground window, activating a window and
 * sending it key codes.
 */
using System;
using System.Collections.Generic;

namespace JallaRex {
    public interface ICameraPlatform {
        List<IntPtr> FindWindows(string name);
        IntPtr Foreground { get; }
        bool Activate(IntPtr window);
        bool SendKeys(IntPtr window, int[] keys);
    }
}
