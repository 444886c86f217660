// Stand-in for the licence server (http://licensing.example), which can't be reached
// from here. It answers every GET with a status page that lists no licence, so it
// always refuses, whatever GUID is asked about, and prints each request's URL.
// Usage: LicensingServer.exe PORT
using System;
using System.Net;
using System.Text;

class Program
{
    static void Main(string[] args)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://*:" + args[0] + "/");
        listener.Start();
        byte[] page = Encoding.UTF8.GetBytes("<html><body>System status: no licences.</body></html>");
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl);
            context.Response.ContentType = "text/html";
            context.Response.OutputStream.Write(page, 0, page.Length);
            context.Response.Close();
        }
    }
}
