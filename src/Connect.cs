/*
 * Defines a two-value calculator mode and a connection contract that writes byte buffers.
 */
namespace JallaRex {
    internal enum CalculatorMode { Macro, Micro }

    public interface Connect {
        bool isConnected();
        int write(byte[] buffer);
    }
}
