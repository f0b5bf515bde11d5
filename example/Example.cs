// Plays the COM caller: Example HOST PORT USER PASSWORD
using System;
using AppServerProxy;

class Example
{
    static void Main(string[] args)
    {
        AppServerClient cliente = new AppServerClient();
        cliente.Set_Appserver(args[0], args[1]);
        object datos;
        string texto;
        // User and password travel as a two-item object array; the server answers 1 with a reason
        // in texto when it refuses them, and any code other than 0 ends the run here.
        int login = cliente.ProgramLogin(new object[] { args[2], args[3] }, out datos, out texto);
        Console.WriteLine("ProgramLogin: " + login + ", datos " + string.Join(", ", (object[])datos) + ", texto " + texto);
        if (login != 0)
        {
            cliente.Dispose();
            return;
        }
        int errores, registros;
        // DBNull.Value is accepted for the parameters; the client turns it into an array before
        // sending.
        object owner = "", parametros = DBNull.Value;
        // When the server returns no result, the client hands back DBNull.Value, so GetType().Name
        // prints DBNull.
        Console.WriteLine("AS_ApplyUpdates: " + cliente.AS_ApplyUpdates("clientes", new object[] { "fila 1", "fila 2" }, 0, out errores, ref owner).GetType().Name + ", errores " + errores);
        // A count of -1 asks for every row the provider holds.
        object filas = cliente.AS_GetRecords("clientes", -1, out registros, 0, null, ref parametros, ref owner);
        Console.WriteLine("AS_GetRecords: " + string.Join(", ", (object[])filas) + ", registros " + registros);
        Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());
        cliente.Dispose();
    }
}
