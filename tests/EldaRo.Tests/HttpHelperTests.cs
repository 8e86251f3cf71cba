/*
 * Tests the RequestPost and RequestGet string extensions against a local HttpListener that echoes
 * each request back, so every assertion compares one whole echoed line. Each method is tried with
 * three overloads: a key and callback URL, a header dictionary, and a callback that edits the
 * request. The constructor starts the listener and its serving loop, and Dispose closes it, which
 * ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using EldaRo.ToolCommon;
using Xunit;

namespace EldaRo.Tests
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 answers with what it received: method, body and query, and
    /// three headers.
    /// The path /fail answers with status 500.
    /// </summary>
    public class HttpHelperTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url;

        public HttpHelperTests()
        {
            // Binding to port 0 lets the system pick a free port. The probe is stopped so the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(_url);
            _listener.Start();
            // GetContext blocks, so the loop runs on a pool thread and the constructor returns
            // straight away.
            Task.Run(() => Serve());
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // Closing the listener makes GetContext throw, and that ends the loop.
                    return;
                }
                var request = context.Request;
                var body = new StreamReader(request.InputStream).ReadToEnd();
                // The fields are method, body plus query, Authorization, CallBackUrl and X-Trace.
                // A header that is absent is null, and string.Join writes it as an empty field.
                var answer = Encoding.UTF8.GetBytes(string.Join("|", request.HttpMethod, body + request.Url.Query,
                    request.Headers["Authorization"], request.Headers["CallBackUrl"], request.Headers["X-Trace"]));
                context.Response.StatusCode = request.Url.AbsolutePath == "/fail" ? 500 : 200;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        [Fact]
        public void Post_sends_body_and_headers()
        {
            // The key overload sends Authorization with a "Bearer " prefix, and the callback URL
            // goes in CallBackUrl. In the dictionary overload the "Auth" entry is what reaches
            // Authorization.
            Assert.Equal("POST|{\"a\":1}|Bearer a2V5|aHR0cDovL2Ni|", (_url + "orders").RequestPost("{\"a\":1}", "key", "http://cb"));
            Assert.Equal("POST|{}|Bearer azI=||dA==", (_url + "orders").RequestPost("{}", new Dictionary<string, string> { { "Auth", "k2" }, { "X-Trace", "t" }, { "Empty", "" } }));
            Assert.Equal("POST|body|||f", (_url + "orders").RequestPost("body", r => { r.Headers["X-Trace"] = "f"; return r; }));
        }

        [Fact]
        public void Get_sends_headers_and_an_error_status_still_gives_the_body()
        {
            Assert.Equal("GET||Bearer a2V5|aHR0cDovL2Ni|", (_url + "orders").RequestGet("", "key", "http://cb"));
            Assert.Equal("GET||Bearer azI=||dA==", (_url + "orders").RequestGet("", new Dictionary<string, string> { { "Authorization", "k2" }, { "X-Trace", "t" } }));
            // A 500 status still returns the response body instead of throwing.
            Assert.Equal("GET||||", (_url + "fail").RequestGet("", r => r));
            // GET data is appended to an existing query with '&'.
            Assert.Equal("GET|?a=1&b=2|||", (_url + "orders?a=1").RequestGet("b=2", r => r));
            Assert.Equal("POST|x|||", (_url + "fail").RequestPost("x", r => r));
        }
    }
}
