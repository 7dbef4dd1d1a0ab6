/*
 * An HTTP server that serves files from memory on loopback for the download tests. The constructor
 * finds a free port, starts an HttpListener and a background accept loop, and each request is
 * answered on the thread pool. Add registers bytes under "/" + name and returns the URL, while Url
 * builds URLs for any name, and names never added answer 404. A full request for the Gated name
 * stops after half the data until Open or Dispose sets the shared gate.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SYRIVO.Tests.Downloads
{
    /// <summary>
    /// Serves files from memory on 127.0.0.1 (Range requests answered with 206, unknown paths with 404).
    /// A gated file sends its first half, then waits for <see cref="Open"/>.
    /// </summary>
    sealed class FileServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        readonly ManualResetEvent gate = new ManualResetEvent(false);
        readonly int port;
        /// <summary>
        /// A file name without the leading slash, compared with the request path as "/" + Gated;
        /// null gates nothing.
        /// </summary>
        public string Gated;

        public FileServer()
        {
            // Binding to port 0 lets the system pick a free port; the probe is stopped so the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public Uri Add(string name, byte[] data)
        {
            // The lock guards the dictionary against pool threads reading it in Answer at the same
            // time.
            lock (files) files["/" + name] = data;
            return Url(name);
        }

        public Uri Url(string name) => new Uri($"http://127.0.0.1:{port}/{name}");

        public void Open() => gate.Set();

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, which ends the loop and the
                // thread.
                try { context = listener.GetContext(); } catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            try
            {
                byte[] data;
                lock (files) files.TryGetValue(context.Request.Url.AbsolutePath, out data);
                if (data == null)
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    return;
                }
                var range = context.Request.Headers["Range"];
                // Reads only the "bytes=N-" form: Substring(6) drops "bytes=" and TrimEnd leaves
                // the start offset. For example, "bytes=150000-" gives 150000 and the header
                // "bytes 150000-299999/300000".
                int from = range == null ? 0 : int.Parse(range.Substring(6).TrimEnd('-'));
                if (range != null)
                {
                    context.Response.StatusCode = 206;
                    context.Response.AddHeader("Content-Range", $"bytes {from}-{data.Length - 1}/{data.Length}");
                }
                // The length counts from the offset; a gated request starts at 0 and sends both
                // halves, so it still declares the full length.
                context.Response.ContentLength64 = data.Length - from;
                var output = context.Response.OutputStream;
                // Only a request without a Range header is gated, so a resumed range request
                // always streams on without waiting.
                if (range == null && context.Request.Url.AbsolutePath == "/" + Gated)
                {
                    output.Write(data, 0, data.Length / 2);
                    output.Flush();
                    // Waits at most 20 seconds; setting from to the halfway point afterwards sends
                    // the rest without repeating the first half.
                    gate.WaitOne(20000);
                    from = data.Length / 2;
                }
                output.Write(data, from, data.Length - from);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client broke the connection off (suspend, cancel).
            }
        }

        public void Dispose()
        {
            // The gate is set before the listener closes, so no pool thread stays blocked in
            // WaitOne after disposal.
            gate.Set();
            listener.Close();
        }
    }
}
