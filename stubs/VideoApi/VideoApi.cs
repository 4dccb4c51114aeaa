// Stand-in for the video API that the uploader posts to: it saves each posted video under a folder.
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;

namespace Stubs
{
    public class VideoApi
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            HttpListener listener = Listen(prefix);
            Console.WriteLine("Listening on " + prefix);
            Serve(listener, args.Length > 1 ? args[1] : "uploads");
        }

        public static HttpListener Listen(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            return listener;
        }

        public static void Serve(HttpListener listener, string folder)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    JObject video = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                    string path = Path.Combine(folder, (string)video["AgreegatorId"], (string)video["CameraId"],
                        Path.GetFileName(((string)video["FilePath"]).Replace('\\', '/')));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, video["VideoArray"].ToObject<byte[]>());
                    Console.WriteLine(path);
                    context.Response.StatusCode = 200;
                }
                catch (Exception)
                {
                    context.Response.StatusCode = 400;
                }
                context.Response.Close();
            }
        }
    }
}
