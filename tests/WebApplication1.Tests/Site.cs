/*
 * Starts the site as a child process on a free loopback port and polls until Test.aspx answers
 * with 200, then kills the script's whole process group on Dispose. Browser drives pages over HTTP
 * with its own cookie jar. Each post is rebuilt from the inputs in the last HTML it received, so
 * Open must run before Click or Value. Script output is collected into a log that is shown only
 * when startup fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace WebApplication1.Tests
{
    /// <summary>The site, started from the README's start command on a free loopback port.</summary>
    public sealed class Site : IDisposable
    {
        /// <summary>
        /// The setsid process; Dispose signals the negative of its Id, which addresses the whole
        /// process group.
        /// </summary>
        private readonly Process process;
        /// <summary>
        /// Both output handlers append here from pool threads, hence the lock around each
        /// AppendLine.
        /// </summary>
        private readonly StringBuilder log = new StringBuilder();

        public Site()
        {
            // Binding to port 0 lets the OS pick a free port. Stopping releases it so the script
            // can bind it once it receives it through PORT.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port + "/";

            // Walks up from the test binaries to the first folder holding run.sh. If there is
            // none, root ends as null and Path.Combine throws ArgumentNullException.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "run.sh")))
                root = Path.GetDirectoryName(root);
            // Tests write extra pages here, beside Test.aspx, so the running site serves them.
            SiteRoot = Path.Combine(root, "src", "WebApplication1");
            // setsid makes the script a process group of its own, so Dispose stops it with nginx and the FastCGI server.
            var start = new ProcessStartInfo("setsid", "./run.sh")
            {
                WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            start.EnvironmentVariables["PORT"] = port.ToString();
            process = Process.Start(start);
            // e.Data is null when a stream closes, and AppendLine(null) then adds just a line
            // break.
            process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            // Reading both pipes asynchronously keeps a chatty script from blocking on a full
            // pipe.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // Polls once a second, for at most three minutes from now.
            for (DateTime until = DateTime.Now.AddMinutes(3); ; Thread.Sleep(1000))
            {
                try
                {
                    // A refused connection during startup surfaces from .Result as an
                    // AggregateException and is swallowed so the loop retries. A non-200 answer
                    // also retries.
                    using (var client = new HttpClient())
                        if (client.GetAsync(Url + "Test.aspx").Result.StatusCode == HttpStatusCode.OK)
                            return;
                }
                catch (AggregateException) { }
                // Gives up early when the script has already exited, and reports everything it
                // printed.
                if (process.HasExited || DateTime.Now > until)
                    throw new Exception("The site did not start:\n" + log);
            }
        }

        public string Url { get; }

        public string SiteRoot { get; }

        /// <summary>
        /// Waits for the kill command itself, then up to 30 seconds for the script to end.
        /// </summary>
        public void Dispose()
        {
            Process.Start("kill", "-TERM -- -" + process.Id).WaitForExit();
            process.WaitForExit(30000);
        }
    }

    /// <summary>A user's session: plain GETs and form posts, as a browser sends them without script.</summary>
    public class Browser
    {
        /// <summary>
        /// The cookie container keeps the session cookie, so each Browser is one server session.
        /// </summary>
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        private readonly string url;

        public Browser(Site site, string page = "Test.aspx") { url = site.Url + page; }

        /// <summary>
        /// Last page received. Click and Value read only this, so it is null until Open or Click
        /// has run.
        /// </summary>
        public string Html { get; private set; }

        public string Open() => Html = Send(client.GetAsync(url).Result);

        /// <summary>Posts the form with the text boxes as shown, but for the changes, and the named button clicked.</summary>
        public string Click(string button, params string[] nameValuePairs)
        {
            // Only "<input " tags with double-quoted attributes are seen. Unnamed inputs and
            // submit buttons are left out, and a missing value posts as "".
            var form = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Html, "<input [^>]*>"))
            {
                string name = Attribute(input.Value, "name");
                if (name != null && Attribute(input.Value, "type") != "submit")
                    form[name] = WebUtility.HtmlDecode(Attribute(input.Value, "value") ?? "");
            }
            // Pairs override shown values. An odd count throws IndexOutOfRangeException on the
            // last name.
            for (int i = 0; i < nameValuePairs.Length; i += 2)
                form[nameValuePairs[i]] = nameValuePairs[i + 1];
            // Any non-empty value marks the named button as clicked; e.g. Click("ButtonSave", box,
            // "5") posts every box as shown except box=5, plus ButtonSave=x.
            form[button] = "x";
            return Html = Send(client.PostAsync(url, new FormUrlEncodedContent(form)).Result);
        }

        /// <summary>The value of the text box with that name, or null when the page has none.</summary>
        public string Value(string name)
        {
            // Finds the first input whose name matches exactly; Escape is needed because the names
            // contain "$".
            Match input = Regex.Match(Html, "<input [^>]*name=\"" + Regex.Escape(name) + "\"[^>]*>");
            return input.Success ? WebUtility.HtmlDecode(Attribute(input.Value, "value") ?? "") : null;
        }

        private static string Attribute(string tag, string name)
        {
            // Requires a space before the attribute, so "xname=" does not match "name=".
            Match match = Regex.Match(tag, " " + name + "=\"([^\"]*)\"");
            return match.Success ? match.Groups[1].Value : null;
        }

        private static string Send(HttpResponseMessage response)
        {
            // The body is read first so that a failed status check prints the returned HTML.
            string html = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, html);
            return html;
        }
    }
}
