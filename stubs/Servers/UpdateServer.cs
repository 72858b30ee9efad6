// Replacement for the update servers, which can't be had here. It answers the version request
// with the version it was given, the update-info request with the prompt flag it was given, the
// download with a file from the folder it was given, and keeps the logs uploaded to it and prints
// them on its console.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace Servers
{
    public class UpdateServer : StubServer
    {
        public UpdateServer(string url, string version, bool promptInCp1, string folder) : base(url)
        {
            Version = version;
            PromptInCp1 = promptInCp1;
            Folder = folder;
        }

        public string Version { get; set; }
        public bool PromptInCp1 { get; set; }
        public string Folder { get; set; }
        public List<string> Logs { get; } = new List<string>();

        protected override void Handle(string path, NameValueCollection values, HttpListenerResponse response)
        {
            if (path.StartsWith("/version/"))
            {
                Write(response, JsonConvert.SerializeObject(new { version = Version }));
            }
            else if (path.EndsWith("/update-info.json"))
            {
                Write(response, JsonConvert.SerializeObject(new { latestVersion = Version, promptInCp1 = PromptInCp1 }));
            }
            else if (path.StartsWith("/download/") && Directory.Exists(Folder) && Directory.GetFiles(Folder).OrderBy(f => f).FirstOrDefault() is string file)
            {
                var bytes = File.ReadAllBytes(file);
                response.ContentType = "application/octet-stream";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            else if (path == "/updater/logs")
            {
                Logs.Add(values["log"]);
                System.Console.WriteLine("log uploaded: " + values["log"]);
            }
            else
            {
                response.StatusCode = 404;
            }
        }
    }
}
