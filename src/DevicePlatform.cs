/*
 * A device platform lists USB serial devices and opens named ports that discard input, write, read
 * and dispose.
 */
using System;

namespace JallaRex {
    internal interface IDevicePlatform {
        UsbSerialDevice[] Enumerate();
        IProbePort Open(string portName);
    }

    internal interface IProbePort : IDisposable {
        void DiscardInput();
        void Write(byte[] bytes);
        int Read(byte[] bytes);
    }
}
