/*
 * Starts a one-request HttpListener on a loopback port and checks WebUtils.GetPost. The call must
 * send the given user agent and a form-encoded body built from alternating name and value
 * arguments, then return the response text.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using JalsaRio;
using Xunit;

namespace VentityTests.JalsaRio
{
    public class WebUtilsTests
    {
        [Fact]
        public void GetPostSendsEncodedFormDataAndReturnsTheReply()
        {
            // Binding to port 0 lets the OS pick a free port. The probe stops at once so that
            // HttpListener can claim that port for its prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var prefix = $"http://127.0.0.1:{port}/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                var serve = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        body = reader.ReadToEnd();
                    }
                    // Echoing the user agent and the body together lets one string check both. "a
                    // b" arriving as "a+b" shows form URL encoding.
                    var reply = Encoding.ASCII.GetBytes(context.Request.UserAgent + "|" + body);
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                });

                var answer = WebUtils.GetPost(prefix, "tester", "q", "a b", "n", "1");

                Assert.Equal("tester|q=a+b&n=1", answer);
                // Waiting on the server task brings out any exception it threw before the listener
                // is disposed.
                serve.Wait();
            }
        }
    }
}
