// Stand-in for the update server that ProductManager talks to; it is not the real server.
// For any product NAME it serves, from a folder:
//   GET /publish/NAME/win/getversion  ->  {"version": N}, N read from FOLDER/NAME/version.txt
//   GET /publish/NAME/win/download    ->  FOLDER/NAME/package.zip, with its Content-Length
// Start: dotnet run --project stubs/UpdateServer -- PORT FOLDER
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UniLauncher.Stubs
{
    public static class UpdateServer
    {
        public static async Task Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: UpdateServer PORT FOLDER");
                Environment.Exit(2);
                return;
            }
            using HttpListener listener = Start(port, args[1]);
            Console.WriteLine($"Update server stand-in on http://127.0.0.1:{port}/ serving {Path.GetFullPath(args[1])}");
            await Task.Delay(Timeout.Infinite);
        }

        /// <summary>Listens on 127.0.0.1:port and serves folder until the listener is stopped.</summary>
        public static HttpListener Start(int port, string folder)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch { return; }
                    _ = Task.Run(() => Serve(context, folder));
                }
            });
            return listener;
        }

        private static void Serve(HttpListenerContext context, string folder)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                // publish/NAME/win/getversion or publish/NAME/win/download
                string[] parts = context.Request.Url!.AbsolutePath.Trim('/').Split('/');
                string? file = parts.Length == 4 && parts[0] == "publish" && parts[2] == "win"
                    ? parts[3] switch { "getversion" => "version.txt", "download" => "package.zip", _ => null }
                    : null;
                string path = file == null ? "" : Path.Combine(folder, parts[1], file);
                if (!File.Exists(path))
                {
                    response.StatusCode = 404;
                    return;
                }

                if (file == "version.txt")
                {
                    int version = int.Parse(File.ReadAllText(path).Trim());
                    byte[] body = Encoding.UTF8.GetBytes($"{{\"version\": {version}}}");
                    response.ContentType = "application/json";
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body);
                }
                else
                {
                    using FileStream package = File.OpenRead(path);
                    response.ContentType = "application/zip";
                    response.ContentLength64 = package.Length;
                    package.CopyTo(response.OutputStream);
                }
            }
            catch
            {
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }
    }
}
