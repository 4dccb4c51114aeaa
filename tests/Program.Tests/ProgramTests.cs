using Stubs;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace BraveBex.VideoUploader.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// One folder serves the whole run, so each test uses its own file name to keep its check
        /// apart.
        /// </summary>
        static readonly string Saved = Directory.CreateTempSubdirectory().FullName;
        static readonly byte[] Video = Guid.NewGuid().ToByteArray();

        static ProgramTests()
        {
            // The listener binds before the constructor returns, so the port is open before any
            // test starts the program. A busy port makes this throw, failing every test.
            var listener = VideoApi.Listen("http://127.0.0.1:5080/");
            Task.Run(() => VideoApi.Serve(listener, Saved));
        }

        // Runs Program.dll as a process in a new folder that holds the video, typing the line on its input.
        static string Run(string video, string typed, params string[] args)
        {
            string work = Directory.CreateTempSubdirectory().FullName;
            // A rooted video path replaces work in Path.Combine.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(work, video)));
            File.WriteAllBytes(Path.Combine(work, video), Video);
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = work, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Program.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(start))
            {
                process.StandardInput.WriteLine(typed);
                // Closing input lets the program's read end after the typed line instead of
                // waiting.
                process.StandardInput.Close();
                // Output is read to the end before WaitForExit, so a full pipe cannot stall both
                // processes.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }

        [Fact]
        public void PathSplitOverArgumentsIsUploaded()
        {
            // The space splits the path into two arguments, which must be joined with one space to
            // give "my video.mp4".
            Assert.Equal("Video uploaded", Run("x/y/z/AGG/CAM/my video.mp4", "", "x/y/z/AGG/CAM/my", "video.mp4"));
            Assert.Equal(Video, File.ReadAllBytes(Path.Combine(Saved, "AGG/CAM/my video.mp4")));
        }

        [Fact]
        public void TypedPathIsUploaded()
        {
            // With no arguments, the path is taken from the typed line.
            Assert.Equal("Video uploaded", Run("x/y/z/AGG/CAM/typed.mp4", "x/y/z/AGG/CAM/typed.mp4"));
            Assert.Equal(Video, File.ReadAllBytes(Path.Combine(Saved, "AGG/CAM/typed.mp4")));
            Assert.Equal("Video uploaded", Run("C:\\x\\y\\z\\AGG\\CAM\\win.mp4", "C:\\x\\y\\z\\AGG\\CAM\\win.mp4"));
            Assert.Equal(Video, File.ReadAllBytes(Path.Combine(Saved, "AGG/CAM/win.mp4")));
        }

        [Fact]
        public void PathWithTooFewFoldersIsNotUploaded()
        {
            // Only two folders sit above the file, so no upload is expected.
            Assert.Equal("Video not uploaded", Run("AGG/CAM/v.mp4", "", "AGG/CAM/v.mp4"));
        }
    }
}
