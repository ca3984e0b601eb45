// Stand-in for the Windows serial driver's part: Mono never raises SerialPort.DataReceived, so
// this launcher raises it on every open SerialPort of the program's forms whenever bytes wait,
// then runs the program's own entry point.
// Usage: mono Launcher.exe JallaRex.exe
using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

public static class Launcher
{
    [STAThread]
    static void Main(string[] args)
    {
        Assembly program = Assembly.LoadFrom(args[0]);
        new Thread(Pump) { IsBackground = true, Name = "DataReceived pump" }.Start();
        program.EntryPoint.Invoke(null, program.EntryPoint.GetParameters().Length == 0 ? null : new object[] { new string[0] });
    }

    static readonly MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic,
        null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
    static readonly ConstructorInfo chars = typeof(SerialDataReceivedEventArgs).GetConstructor(
        BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerialData) }, null);

    /// <summary>
    /// Raises DataReceived once for every open port of every open form that has bytes waiting.
    /// </summary>
    public static void Pump()
    {
        while (true)
        {
            Thread.Sleep(5);
            try
            {
                foreach (Form form in Application.OpenForms)
                    for (Type type = form.GetType(); type != null; type = type.BaseType)
                        foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                        {
                            SerialPort port = field.FieldType == typeof(SerialPort) ? (SerialPort)field.GetValue(form) : null;
                            if (port != null && port.IsOpen && port.BytesToRead > 0)
                                raise.Invoke(port, new object[] { chars.Invoke(new object[] { SerialData.Chars }) });
                        }
            }
            catch (InvalidOperationException) { }
            catch (TargetInvocationException) { }
        }
    }
}
