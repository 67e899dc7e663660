/*
 * Runs the example site for the "example" test collection and reads its pages. The constructor
 * starts example/start under bash on a free port and waits for the home page to answer. Slides and
 * Script pull slide names and script escapes out of the markup, and Dispose stops the site.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace SlideshowWebpart.Tests
{
    /// <summary>Runs example/start on a free port for the tests, and stops it when they are done.</summary>
    public sealed class ExampleHost : IDisposable
    {
        private readonly Process start;

        public ExampleHost()
        {
            // Binding port 0 makes the system hand out a free port, which is released at once so
            // the site can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string top = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(top, "example", "start"))) top = Path.GetDirectoryName(top);
            ProcessStartInfo info = new ProcessStartInfo("bash", "example/start") { WorkingDirectory = top, UseShellExecute = false };
            info.EnvironmentVariables["PORT"] = port.ToString();
            start = Process.Start(info);
            Url = "http://127.0.0.1:" + port;
            // Polls every half second. A WebException is swallowed only while the three minutes
            // last and the script is still running; after that it leaves the constructor.
            for (DateTime until = DateTime.Now.AddMinutes(3); ; Thread.Sleep(500))
            {
                try
                {
                    Page("");
                    return;
                }
                catch (WebException) when (DateTime.Now < until && !start.HasExited)
                {
                }
            }
        }

        public string Url { get; private set; }

        /// <summary>The example page for a query, as a browser asks for it.</summary>
        public string Page(string query)
        {
            return Get("/Default.aspx?" + query.Replace("http://HOST", Url));
        }

        public string Get(string path)
        {
            using (WebClient web = new WebClient())
            {
                web.Headers[HttpRequestHeader.UserAgent] = "Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36";
                return web.DownloadString(Uri.EscapeUriString(Url + path));
            }
        }

        /// <summary>The file names of the slides, in their order.</summary>
        public static string Slides(string html)
        {
            // Only one group matches each time: the last path segment of a CSS url or of a Pic
            // array entry. For example, /team/Photos/Kim\&#39;s office.png gives Kim\'s office.png
            // after HtmlDecode and Kim's office.png after Script.
            return String.Join(",", Regex.Matches(html, "background-image:url\\(\"[^\"]*/([^\"/]+)\"\\)|Pic\\w+\\[\\d+\\] = '[^']*/([^'/]+)'")
                .Cast<Match>().Select(m => Script(WebUtility.HtmlDecode(m.Groups[1].Value + m.Groups[2].Value))));
        }

        /// <summary>Script text with its escapes read as the browser reads them.</summary>
        public static string Script(string text)
        {
            return Regex.Replace(text, "\\\\(u([0-9a-f]{4})|.)", m => m.Groups[2].Success ? ((char)Convert.ToInt32(m.Groups[2].Value, 16)).ToString() : m.Groups[1].Value);
        }

        public void Dispose()
        {
            Process.Start("kill", "-TERM " + start.Id).WaitForExit();
            start.WaitForExit();
        }
    }

    [CollectionDefinition("example")]
    public class ExampleCollection : ICollectionFixture<ExampleHost>
    {
    }
}
