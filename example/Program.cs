// The Delphi client's part: dotnet run --project example -- HOST PORT USER PASSWORD [RECORD...]
using KNmPacntBD;
using System;
using System.Linq;
using System.Runtime.InteropServices;

KNmPacnt server = new KNmPacnt();
try
{
    server.Set_Appserver(args[0], args[1]);
    // A return of 0 means the login worked; any other value leaves the reason in error, and the
    // provider calls are skipped.
    int login = server.ProgramLogin(new object[] { args[2], args[3] }, out object dataOut, out string error);
    Console.WriteLine("ProgramLogin: " + login + " " + error);
    if (login == 0)
    {
        Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
        object ownerData = null;
        // The arguments after the password go to the Empleados provider as its records, and the
        // count of -1 below asks for all of them back.
        server.AS_ApplyUpdates("Empleados", args.Skip(4).ToArray<object>(), -1, out int errorCount, ref ownerData);
        object parameters = DBNull.Value;
        object records = server.AS_GetRecords("Empleados", -1, out int recsOut, 0, null, ref parameters, ref ownerData);
        Console.WriteLine("AS_GetRecords: " + string.Join(" ", (object[])records) + " (RecsOut: " + recsOut + ")");
    }
    server.Dispose();
    return 0;
}
catch (COMException e)
{
    // Server faults and broken connections arrive here as a COMException that carries their text.
    Console.WriteLine(e.Message);
    return 1;
}
