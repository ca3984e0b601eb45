// Stand-in for the Windows serial driver's part: Mono never raises SerialPort.DataReceived, so
// this launcher raises it on every open SerialPort of the program's forms whenever bytes wait,
// then runs the program's own entry point. It also does Windows' part of a device arriving or
// leaving (WM_DEVICECHANGE for each COM<n> link that appears or goes), and runs the program with
// its own folder as the base directory, as Windows does.
// Usage: mono Launcher.exe JallaRex.exe
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

public static class Launcher
{
    [STAThread]
    static void Main(string[] args)
    {
        string program = Path.GetFullPath(args[0]), folder = Path.GetDirectoryName(program);
        if (Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar) != folder)
        {
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = program + ".config" };
            AppDomain.CreateDomain("JallaRex", null, setup).ExecuteAssembly(typeof(Launcher).Assembly.Location, args);
            return;
        }
        Assembly entry = Assembly.LoadFrom(program);
        new Thread(Pump) { IsBackground = true, Name = "DataReceived pump" }.Start();
        entry.EntryPoint.Invoke(null, entry.EntryPoint.GetParameters().Length == 0 ? null : new object[] { new string[0] });
    }

    static readonly MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic,
        null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
    static readonly ConstructorInfo chars = typeof(SerialDataReceivedEventArgs).GetConstructor(
        BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerialData) }, null);
    static readonly MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
    static HashSet<string> ports = new HashSet<string>();

    [DllImport("libc")]
    static extern int access(string path, int mode);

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
                WatchPorts();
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
            // A port whose device is gone fails here as it does in the program.
            catch (IOException) { }
        }
    }

    /// <summary>
    /// Sends every open form WM_DEVICECHANGE (0x0219) for each COM&lt;n&gt; link in the working
    /// directory (or JALLAREX_STUB_DIR) that has appeared (0x8000) or gone (0x8004) since the last
    /// look. A link whose rail has ended leads nowhere: that device is gone.
    /// </summary>
    static void WatchPorts()
    {
        string dir = Environment.GetEnvironmentVariable("JALLAREX_STUB_DIR");
        HashSet<string> present = new HashSet<string>();
        foreach (string path in Directory.GetFiles(string.IsNullOrEmpty(dir) ? "." : dir, "COM*"))
            if (Regex.IsMatch(Path.GetFileName(path), "^COM[0-9]+$") && access(path, 0) == 0) present.Add(Path.GetFileName(path));
        foreach (string port in present) if (!ports.Contains(port)) Announce(0x8000, port);
        foreach (string port in ports) if (!present.Contains(port)) Announce(0x8004, port);
        ports = present;
    }

    /// <summary>
    /// Calls each form's WndProc on its own thread with a DEV_BROADCAST_PORT in lParam: size,
    /// device type 3 (a port), reserved, then the port's name in UTF-16 with its terminator.
    /// </summary>
    static void Announce(int change, string port)
    {
        foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            if (form.IsHandleCreated)
                form.BeginInvoke((MethodInvoker)delegate
                {
                    if (form.IsDisposed) return;
                    int size = 12 + (port.Length + 1) * 2;
                    IntPtr data = Marshal.AllocHGlobal(size);
                    try
                    {
                        Marshal.WriteInt32(data, size);
                        Marshal.WriteInt32(data, 4, 3);
                        Marshal.WriteInt32(data, 8, 0);
                        byte[] name = System.Text.Encoding.Unicode.GetBytes(port + "\0");
                        Marshal.Copy(name, 0, IntPtr.Add(data, 12), name.Length);
                        wndProc.Invoke(form, new object[] { Message.Create(form.Handle, 0x0219, (IntPtr)change, data) });
                    }
                    finally { Marshal.FreeHGlobal(data); }
                });
    }
}
