// Stand-in for the update web service (IBTUpdateCheckDienst): hosts the service and serves the
// catalog's files over HTTP on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Threading;
using SYRIVO.Setup.Updater.Interfaces;

namespace UpdateServer
{
    /// <summary>
    /// Hosts <see cref="UpdateCheckService"/> at http://127.0.0.1:PORT/BTUpdateCheckDienst (basic HTTP
    /// binding) and serves the catalog's files at http://127.0.0.1:PORT/files/.
    /// </summary>
    public sealed class UpdateServerHost : IDisposable
    {
        private readonly ServiceHost _serviceHost;
        private readonly HttpListener _fileListener = new HttpListener();
        private readonly string _fileFolder;

        /// <summary>
        /// Reads the catalog and starts the service and the file server.
        /// </summary>
        public UpdateServerHost(string catalogPath, int port)
        {
            ServiceAddress = new Uri(string.Format("http://127.0.0.1:{0}/BTUpdateCheckDienst", port));
            FileAddress = new Uri(string.Format("http://127.0.0.1:{0}/files/", port));
            var catalog = new Catalog(catalogPath, FileAddress);
            _fileFolder = catalog.FileFolder;

            _serviceHost = new ServiceHost(new UpdateCheckService(catalog));
            _serviceHost.AddServiceEndpoint(typeof(IBTUpdateCheckDienst), new BasicHttpBinding(), ServiceAddress);
            _serviceHost.Open();

            // Mono's service host listens on all addresses of the port; a listener of the same port
            // must use the same wildcard to share it. The files are still addressed at 127.0.0.1.
            _fileListener.Prefixes.Add(string.Format("http://*:{0}/files/", port));
            _fileListener.Start();
            new Thread(ServeFiles) { IsBackground = true }.Start();
        }

        public Uri ServiceAddress { get; private set; }

        public Uri FileAddress { get; private set; }

        private void ServeFiles()
        {
            while (_fileListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _fileListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => ServeFile(context));
            }
        }

        /// <summary>
        /// Answers GET and HEAD for a file of the catalog's folder, with byte ranges ("Range: bytes=N-" and "N-M").
        /// </summary>
        private void ServeFile(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string name = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring(FileAddress.AbsolutePath.Length));
                string path = Path.Combine(_fileFolder, name);
                if (name.Length == 0 || name.Contains("..") || name.IndexOfAny(new[] { '/', '\\' }) >= 0 || !File.Exists(path))
                {
                    response.StatusCode = 404;
                    Console.WriteLine("{0} {1} -> 404", context.Request.HttpMethod, name);
                    return;
                }

                byte[] content = File.ReadAllBytes(path);
                long from = 0, to = content.Length - 1;
                string range = context.Request.Headers["Range"];
                if (range != null && range.StartsWith("bytes="))
                {
                    string[] bounds = range.Substring(6).Split('-');
                    from = long.Parse(bounds[0]);
                    if (bounds.Length > 1 && bounds[1].Length > 0)
                        to = Math.Min(to, long.Parse(bounds[1]));
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", from, to, content.Length));
                }
                response.AddHeader("Accept-Ranges", "bytes");
                response.ContentLength64 = Math.Max(0, to - from + 1);
                Console.WriteLine("{0} {1} -> {2} ({3} bytes)", context.Request.HttpMethod, name, response.StatusCode, response.ContentLength64);
                if (context.Request.HttpMethod != "HEAD" && response.ContentLength64 > 0)
                {
                    try
                    {
                        response.OutputStream.Write(content, (int)from, (int)response.ContentLength64);
                    }
                    catch (Exception ex) when (ex is IOException || ex is HttpListenerException)
                    {
                        // The client broke off the transfer (cancelled or suspended); the headers are sent already.
                        Console.WriteLine("{0} {1} -> aborted: {2}", context.Request.HttpMethod, name, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0} -> {1}", context.Request.Url, ex.Message);
                response.StatusCode = 500;
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        /// <summary>
        /// Stops the service and the file server.
        /// </summary>
        public void Dispose()
        {
            _fileListener.Close();
            try { _serviceHost.Close(); } catch (Exception) { _serviceHost.Abort(); }
        }
    }
}
