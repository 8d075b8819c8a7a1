// Stand-in for the local licence service that PriteTecServer asks for its portal access token
// (GpLicenseProxyService: GET http://localhost:39568/localapi/atoken). That service is not part of
// this project and can't be had here. As a licence server's stand-in it refuses every request
// with 403 and hands out no token.
using System;
using System.Net;
using System.Text;

namespace LicenseService
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:39568/");
            listener.Start();
            Console.WriteLine("Licence service stand-in on http://localhost:39568/ refuses every request");
            byte[] body = Encoding.UTF8.GetBytes("{\"error\":\"refused: this stand-in hands out no token\"}");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                context.Response.StatusCode = 403;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
