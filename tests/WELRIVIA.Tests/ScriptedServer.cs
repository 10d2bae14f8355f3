/*
 * Binds the listener to a FreePort URL and answers requests on a background loop with the fixed
 * status and body; Dispose closes the listener, which ends that loop.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace WELRIVIA.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 that gives every request the same answer, counts the requests
    /// and keeps the last one's raw address.
    /// </summary>
    sealed class ScriptedServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();

        public ScriptedServer(int status, string body)
        {
            // The URL ends in a slash, as HttpListener prefixes require.
            Url = $"http://127.0.0.1:{PhoneTest.FreePort()}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    LastRequest = context.Request.RawUrl;
                    // The request is counted before Close sends the response, so a caller that
                    // already has its answer is included in Requests.
                    Requests++;
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
                    context.Response.Close();
                }
            });
        }

        public string Url { get; }

        public string LastRequest { get; private set; }

        public int Requests { get; private set; }

        public void Dispose() => _listener.Close();
    }
}
