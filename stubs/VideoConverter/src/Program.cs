// Stand-in for the media server's video converter daemon plug-in (not in the repository; the
// media server's PluginLoader skips it by name). It does what the web's
// MediaServerTool.MakeConvertTask asks of it: each task file <Tasks>/VideoConvert/*.tk holds a
// VideoConvertModel; the video is made at the target path (the Jpg preview's name less
// ".preview.jpg"), with the preview files the task names (Mp4, Flv, Jpg: first frame), by
// Debian's ffmpeg. Then the source is deleted if the task says so, and the task file; given the
// web's DBService.asmx, the video's resource row is then marked converted (State 1) through it.
//   mono VideoConverter.exe <Tasks folder> [ffmpeg] [DBService.asmx URL]
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.NetWork;

namespace VideoConverter
{
    public static class Program
    {
        private static string ffmpeg;
        private static DBService db;

        public static void Main(string[] args)
        {
            string folder = Path.Combine(args[0], "VideoConvert");
            ffmpeg = args.Length > 1 ? args[1] : "/usr/bin/ffmpeg";
            if (args.Length > 2) db = new DBService { Url = args[2] };
            Directory.CreateDirectory(folder);
            Console.WriteLine("Watching " + folder);
            while (true)
            {
                foreach (string task in Directory.GetFiles(folder, "*.tk"))
                {
                    // A task file younger than a second may still be being written.
                    if (File.GetLastWriteTime(task) > DateTime.Now.AddSeconds(-1)) continue;
                    try
                    {
                        Convert(XmlHelper.FromFile<VideoConvertModel>(task));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(task + ": " + ex.Message);
                    }
                    File.Delete(task);
                }
                Thread.Sleep(1000);
            }
        }

        private static void Convert(VideoConvertModel model)
        {
            Console.WriteLine("Converting " + model.SourceFile);
            const string jpgSuffix = ".preview.jpg";
            string target = null;
            if (!string.IsNullOrEmpty(model.Jpg) && model.Jpg.EndsWith(jpgSuffix))
            {
                target = model.Jpg.Substring(0, model.Jpg.Length - jpgSuffix.Length);
                if (string.Equals(Path.GetExtension(target), Path.GetExtension(model.SourceFile), StringComparison.OrdinalIgnoreCase))
                    File.Copy(model.SourceFile, target, true);
                else
                    Run(model.SourceFile, "", target);
            }
            if (!string.IsNullOrEmpty(model.Mp4) && !File.Exists(model.Mp4)) Run(model.SourceFile, "", model.Mp4);
            if (!string.IsNullOrEmpty(model.Flv)) Run(model.SourceFile, "", model.Flv);
            if (!string.IsNullOrEmpty(model.Jpg)) Run(model.SourceFile, "-frames:v 1 ", model.Jpg);
            if (model.DeleteSource) File.Delete(model.SourceFile);
            ResourceModel resource = db == null || target == null ? null : db.GetResouce(target);
            if (resource != null)
            {
                resource.State = 1;
                db.SaveResource(resource);
            }
        }

        private static void Run(string source, string options, string output)
        {
            using (Process process = new Process())
            {
                process.StartInfo.FileName = ffmpeg;
                process.StartInfo.Arguments = string.Format("-y -loglevel error -i \"{0}\" {1}\"{2}\"", source, options, output);
                process.StartInfo.UseShellExecute = false;
                process.Start();
                process.WaitForExit();
                if (process.ExitCode != 0) throw new IOException("ffmpeg failed making " + output);
            }
        }
    }
}
