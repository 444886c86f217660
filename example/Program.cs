// Does the terminal's part: hands AuthorizeDll the GUID and a buffer for the answer,
// as MQL strings in unmanaged memory, and prints the answer.
// Usage: Example.exe GUID [two [plus [Two [IS [four]]]]]   (each flag true or false)
using System;
using System.Runtime.InteropServices;
using GalreTra;

class Program
{
    static void Main(string[] args)
    {
        var flags = new bool[5];
        for (int i = 0; i < flags.Length && i + 1 < args.Length; i++)
            flags[i] = bool.Parse(args[i + 1]);

        IntPtr pointer = Marshal.AllocHGlobal((args[0].Length + 1) * 2);
        IntPtr pointer2 = Marshal.AllocHGlobal(256);
        new MqlString(pointer).Set(args[0]);
        bool qm = true;
        AuthorizationService.AuthorizeDll(pointer, pointer2, flags[0], flags[1], flags[2], flags[3], flags[4], ref qm);
        Console.WriteLine(new MqlString(pointer2).Get());
        Marshal.FreeHGlobal(pointer);
        Marshal.FreeHGlobal(pointer2);
    }
}
