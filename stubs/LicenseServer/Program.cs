// Stand-in for the licence server's REST API, which can't be had here.
// It answers every request, whatever its method and path, with HTTP 403 and a JSON refusal:
// it never answers success and never makes a key.
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace LicenseServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = Start(int.Parse(args[0]));
            Console.WriteLine($"Licence server stand-in refusing every request on http://localhost:{args[0]}/");
            Serve(listener);
        }

        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            return listener;
        }

        public static void Serve(HttpListener listener)
        {
            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                var refusal = new
                {
                    code = "license_server_stand_in",
                    message = $"Refused {request.HttpMethod} {request.Url.AbsolutePath}: this stand-in refuses every request.",
                    data = new { status = 403 }
                };
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(refusal));

                using var response = context.Response;
                response.StatusCode = 403;
                response.ContentType = "application/json; charset=utf-8";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
        }
    }
}
