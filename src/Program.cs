/*
 * Reads a video file path from the command-line arguments or standard input, then posts that file
 * to an HTTP endpoint as JSON. Main builds the path and prints the outcome; UploadVideo takes the
 * aggregator and camera ids from path segments and packs them, with the file's bytes, into a
 * VideoAttributes object. That object is serialized with Json.NET and posted synchronously. Any
 * exception during the upload, including a non-success status, turns into a false result.
 */
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace BraveBex.VideoUploader
{
    class Program
    {
        static void Main(string[] args)
        {
            string strfilepath = "";
            // With no arguments, one line is read from standard input; a null from end of input
            // makes the Contains call in UploadVideo throw, which yields false.
            if (args.Length==0)
            {
                strfilepath = Console.ReadLine();
            }
            else if(args.Length>0)
            {
                for(int i=0;i< args.Length;i++)
                {
                    // Arguments are joined with one space between them, so a path split on spaces
                    // by the shell is put back whole.
                    strfilepath += (i > 0 ? " " : "") + args[i];
                }
            }
            bool result= UploadVideo(strfilepath);
            if(result)
                Console.WriteLine("Video uploaded");
            else
                Console.WriteLine("Video not uploaded");

        }

        private static bool UploadVideo(string filepathname)
        {
            string agrigatorId= string.Empty;
            string cameraId = string.Empty;
            try
            {
                string _filePath = "";
                // For "C:\a\b" the split keeps "a\b", dropping the drive letter so the segment
                // indexes below count from the first folder.
                if(filepathname.Contains(":\\"))
                {
                    _filePath = filepathname.Split(new string[] { ":\\" }, StringSplitOptions.None)[1];
                }
                else
                {
                    _filePath = filepathname;
                }
                string[] strsplit = _filePath.Split('/', '\\');

                // Needs at least five '/'- or '\'-separated segments after the drive part, for example
                // "x/y/z/AGG/CAM/v.mp4" gives aggregator "AGG" and camera "CAM"; fewer segments
                // throw and the method returns false.
                agrigatorId = strsplit[3];
                cameraId = strsplit[4];
                var client = new HttpClient();

                // Bytes come from the full path as given, not the stripped one.
                var videoBytes = File.ReadAllBytes(filepathname);

                VideoAttributes video = new VideoAttributes();
                video.FilePath = _filePath;
                video.AgreegatorId = agrigatorId;
                video.CameraId = cameraId;
                video.VideoArray = videoBytes;

                // Json.NET writes the byte array as a base64 string; properties never set are sent
                // with their default values.
                string jsonVideoObj = JsonConvert.SerializeObject(video);
                byte[] bytes = Encoding.UTF8.GetBytes(jsonVideoObj);
                ByteArrayContent byteContent = new ByteArrayContent(bytes);
                byteContent.Headers.ContentType = new
                MediaTypeHeaderValue("application/json");

                var video_endpoint = ConfigurationManager.AppSettings["VideoUploaderEndPoint"] + "?";

                var response = client.PostAsync(video_endpoint, byteContent).Result;
                // A non-2xx status throws here and is caught below, so the next line only ever
                // returns true.
                response.EnsureSuccessStatusCode();
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Only FilePath, AgreegatorId, CameraId and VideoArray are filled in by the uploader.
    /// </summary>
    class VideoAttributes
    {
        public Guid Id { get; set; }
        public string AgreegatorId { get; set; }
        public string CameraId { get; set; }
        public string FilePath { get; set; }
        public string text { get; set; }
        public string ThumbnailUrl { get; set; }
        public string MediaCaption { get; set; }
        public DateTime start_date { get; set; }
        public DateTime end_date { get; set; }
        public string TextHeadLine { get; set; }
        public string TextDetails { get; set; }
        public bool IsCloud { get; set; }
        public DateTime CreatedDate { get; set; }
        public Nullable<DateTime> ModifiedDate { get; set; }
        public byte[] VideoArray { get; set; }
    }
}
