/*
 * Each fact gets a new fixture, as xUnit builds one per fact, with an AppServerService hosted in
 * this process on a free loopback port and a client pointed at it. Most facts log in as
 * admin/secreto before the calls under test. Reabrir closes the host and opens another on the same
 * port, which drops the client's session; the facts after it pin how the client reacts.
 * AS_GetRecords logs in again with the remembered credentials and succeeds. AS_ApplyUpdates,
 * EjecutarSQL and BuscarFechaServidor instead raise a COMException. Server faults, transport
 * failures and bad payloads are all expected as COMException, never as a WCF exception.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServerProxy;
using AppServerStandIn;
using Xunit;

// Each test hosts the stand-in server in this process and drives AppServerClient as the example
// does: Set_Appserver("localhost", port), then ProgramLogin.
public class AppServerClientTests : IDisposable
{
    readonly int port;
    ServiceHost host;
    readonly AppServerClient cliente = new AppServerClient();

    public AppServerClientTests()
    {
        // Binding to port 0 lets the OS pick a free loopback port; the listener is stopped so the
        // server can take that port.
        TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        port = ((IPEndPoint)libre.LocalEndpoint).Port;
        libre.Stop();
        host = AppServerService.Abrir(port, "admin", "secreto");
        cliente.Set_Appserver("localhost", port.ToString());
    }

    public void Dispose()
    {
        // Abort shuts the host down at once without waiting for open sessions, so a fact that left
        // the link broken still tears down.
        cliente.Dispose();
        host.Abort();
    }

    /// <summary>
    /// Returns ProgramLogin's code: 0 when the server accepts admin with this password, 1 when it
    /// rejects it.
    /// </summary>
    int Login(string clave, out object datos, out string texto)
    {
        return cliente.ProgramLogin(new object[] { "admin", clave }, out datos, out texto);
    }

    void Login()
    {
        object datos;
        string texto;
        Assert.Equal(0, Login("secreto", out datos, out texto));
    }

    /// <summary>
    /// Drops the link: the host is closed and a new one opened on the same port.
    /// </summary>
    void Reabrir(string clave)
    {
        // Close ends the session the client holds, so its next call finds the link gone; the new
        // host has no logged-in session, but provider rows survive because the server keeps them
        // in a static dictionary.
        host.Close();
        host = AppServerService.Abrir(port, "admin", clave);
    }

    /// <summary>
    /// Appends the rows to the provider, creating it on first use; the error count and owner data
    /// are ignored.
    /// </summary>
    void Escribir(string proveedor, params object[] filas)
    {
        int errores;
        object owner = "";
        cliente.AS_ApplyUpdates(proveedor, filas, 0, out errores, ref owner);
    }

    object[] Leer(string proveedor, ref object parametros)
    {
        int registros;
        object owner = "";
        return (object[])cliente.AS_GetRecords(proveedor, -1, out registros, 0, null, ref parametros, ref owner);
    }

    [Fact]
    public void LoginAcceptedReturnsDataAndRejectedReturnsText()
    {
        object datos;
        string texto;
        Assert.Equal(0, Login("secreto", out datos, out texto));
        // On acceptance the server sends back the user name as the only data item.
        Assert.Equal(new object[] { "admin" }, (object[])datos);
        Assert.Equal(1, Login("mala", out datos, out texto));
        Assert.Equal("Usuario o clave no válidos", texto);
    }

    [Fact]
    public void ReadsThroughAProvider()
    {
        Login();
        Escribir("lectura", "a", "b", "c");
        int registros;
        object parametros = new object[] { "p" }, owner = "dueño";
        // Count 2 over three stored rows: Take(2) yields a and b, and RecsOut is 2.
        object[] filas = (object[])cliente.AS_GetRecords("lectura", 2, out registros, 0, "select", ref parametros, ref owner);
        Assert.Equal(new object[] { "a", "b" }, filas);
        Assert.Equal(2, registros);
        // The server echoes OwnerData from AS_GetParams, Data from AS_DataRequest and Row from
        // AS_RowRequest, so each assert checks the round trip through the client.
        Assert.Equal("dueño", cliente.AS_GetParams("lectura", ref owner));
        Assert.Equal(new object[] { 1, "x" }, (object[])cliente.AS_DataRequest("lectura", new object[] { 1, "x" }));
        Assert.Equal("fila", cliente.AS_RowRequest("lectura", "fila", 1, ref owner));
        // The names come as one comma-joined string over every provider in the process, including
        // other facts' providers, so only membership is checked.
        Assert.Contains("lectura", ((string)cliente.AS_GetProviderNames()).Split(','));
    }

    [Fact]
    public void WritesThroughAProvider()
    {
        Login();
        int errores;
        object owner = new object[] { "o" };
        // The server returns null, which reaches the caller as DBNull.Value; the ref owner array
        // comes back unchanged.
        Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("escritura", new object[] { "f1", "f2" }, 0, out errores, ref owner));
        Assert.Equal(0, errores);
        Assert.Equal(new object[] { "o" }, (object[])owner);
        object parametros = DBNull.Value;
        Assert.Equal(new object[] { "f1", "f2" }, Leer("escritura", ref parametros));
        object p = new object[] { 7 }, o = "dueño";
        cliente.AS_Execute("escritura", "update", ref p, ref o);
        // AS_Execute does nothing on the server, so both ref arguments come back as sent.
        Assert.Equal(new object[] { 7 }, (object[])p);
        Assert.Equal("dueño", o);
        // Updates whose reply timed out (a dropped link, under Mono) are not sent again.
        Reabrir("secreto");
        Assert.Throws<COMException>(() => Escribir("escritura", "f3"));
    }

    [Fact]
    public void RunsSql()
    {
        Login();
        object datos;
        string error;
        // The server returns the input length, 2, echoes the input as the data and sends an empty
        // error text.
        Assert.Equal(2, cliente.EjecutarSQL(new object[] { "select 1", 5 }, out datos, out error));
        Assert.Equal(new object[] { "select 1", 5 }, (object[])datos);
        Assert.Equal("", error);
        // A statement whose reply timed out (a dropped link, under Mono) is not sent again.
        Reabrir("secreto");
        COMException falla = Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "insert" }, out datos, out error));
        // The message carries the inactivity-timeout text, not a server fault.
        Assert.Contains("El tiempo de inactividad ha sido superado", falla.Message);
    }

    [Fact]
    public void RunsTheApplicationCalls()
    {
        Login();
        object datos;
        // Generic echoes its input and returns its length.
        Assert.Equal(2, cliente.Generic(new object[] { "g", 1 }, out datos));
        Assert.Equal(new object[] { "g", 1 }, (object[])datos);
        // The server appends the parameters, user type and user code to the program array: {prog}
        // becomes {prog, par, tipo, cod}.
        cliente.BuscarPathProgramaArreglo(new object[] { "prog" }, "par", "tipo", "cod", out datos);
        Assert.Equal(new object[] { "prog", "par", "tipo", "cod" }, (object[])datos);
        Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
        // Neither call returns anything; the fact only shows they complete without a COMException.
        cliente.AsignaEmpresa(new object[] { "empresa" });
        cliente.ActualizarSalidas("prog");
    }

    [Fact]
    public void ReadsTheServerDate()
    {
        Login();
        // A one-minute margin on each side absorbs the round trip; both clocks are the same
        // machine's.
        Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void RetriedCallLogsInAgainAfterADroppedLink()
    {
        Login();
        Escribir("caida", "antes");
        // Reopened with the same password, so the read that finds the session gone can log in
        // again and succeed, and the row written before the drop is still stored.
        Reabrir("secreto");
        object parametros = DBNull.Value;
        Assert.Equal(new object[] { "antes" }, Leer("caida", ref parametros));
    }

    [Fact]
    public void FailuresBecomeComErrors()
    {
        Login();
        object parametros = DBNull.Value;
        COMException falla = Assert.Throws<COMException>(() => Leer("no_existe", ref parametros));
        // The server's FaultException text becomes the COMException message unchanged.
        Assert.Equal("Proveedor desconocido: no_existe", falla.Message);
        Reabrir("secreto");
        // Unlike the read in the fact above, the date query is not retried after the drop.
        falla = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        Assert.Contains("El tiempo de inactividad ha sido superado", falla.Message);
    }

    [Fact]
    public void DisposeReleasesTheChannel()
    {
        Login();
        cliente.Dispose();
        // After Dispose, any further call raises a COMException.
        Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
    }

    [Fact]
    public void ParamsAndDataAreSentAsArrays()
    {
        Login();
        Escribir("arreglos", "fila");
        // Parameters given as DBNull, a string or an array all reach the server; each time the ref
        // value comes back as an empty string.
        foreach (object entrada in new object[] { DBNull.Value, "uno", new object[] { "a", 2 } })
        {
            object parametros = entrada;
            Assert.Equal(new object[] { "fila" }, Leer("arreglos", ref parametros));
            Assert.Equal("", parametros);
        }
        // DBNull data reaches the server as a one-item array holding an empty string, which it
        // echoes; Generic shows the same, returning length 1.
        Assert.Equal(new object[] { "" }, (object[])cliente.AS_DataRequest("arreglos", DBNull.Value));
        object datos;
        Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
        Assert.Equal(new object[] { "" }, (object[])datos);
    }

    [Fact]
    public void PayloadThatIsNotAnArrayIsAComError()
    {
        object datos;
        string texto;
        // No login is needed: a plain string where ProgramLogin expects an array already fails
        // with a COMException.
        Assert.Throws<COMException>(() => cliente.ProgramLogin("admin", out datos, out texto));
    }

    [Fact]
    public void RejectedReloginAfterADropIsAComError()
    {
        Login();
        Escribir("relogin", "fila");
        // The new host accepts only the password otra, so the client's automatic login with
        // secreto is refused and the read fails with the server's rejection text.
        Reabrir("otra");
        object parametros = DBNull.Value;
        COMException falla = Assert.Throws<COMException>(() => Leer("relogin", ref parametros));
        Assert.Equal("Usuario o clave no válidos", falla.Message);
    }

    [Fact]
    public void LinkFailingDuringLoginReturnsZeroWithTheTransportText()
    {
        Login();
        Reabrir("secreto");
        object datos;
        string texto;
        // Over the dropped link ProgramLogin still returns 0, puts the transport error text in
        // texto and sets the data to the integer 0 instead of an array.
        Assert.Equal(0, Login("secreto", out datos, out texto));
        Assert.False(string.IsNullOrEmpty(texto));
        Assert.Equal(0, datos);
    }
}
