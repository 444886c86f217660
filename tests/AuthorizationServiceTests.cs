/*
 * Tests the exported AuthorizeDll entry and two helpers of AuthorizationService. Each
 * authorization test writes the fixed GUID as an MqlString into unmanaged memory, calls
 * AuthorizeDll, then reads the answer from the second buffer. The 999 test points the default web
 * proxy at a local port, so requests that use it reach a one-shot listener, or nothing when serve
 * is false. The proxy is restored afterwards, and GetResponse and Base64Encode are checked on
 * their own.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using GalreTra;
using Xunit;

namespace GalreTra.Tests
{
    public class AuthorizationServiceTests
    {
        const string Guid = "0f8fad5b-d9cb-469f-a165-70867728950e";

        // Does the terminal's part: the GUID and the answer pass through unmanaged memory.
        static string Authorize(bool two, bool plus, bool Two, out bool qm)
        {
            // 256 bytes covers the 36-character GUID, which needs (36 + 1) * 2 = 74 bytes under
            // the example program's sizing rule.
            IntPtr pointer = Marshal.AllocHGlobal(256);
            IntPtr pointer2 = Marshal.AllocHGlobal(256);
            try
            {
                new MqlString(pointer).Set(Guid);
                // Starting qm at true lets the tests' Assert.False show that the call cleared it.
                qm = true;
                AuthorizationService.AuthorizeDll(pointer, pointer2, two, plus, Two, false, false, ref qm);
                return new MqlString(pointer2).Get();
            }
            finally
            {
                // Both buffers are freed in finally, so an exception from AuthorizeDll does not
                // leak them.
                Marshal.FreeHGlobal(pointer);
                Marshal.FreeHGlobal(pointer2);
            }
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Theory]
        [InlineData(true, false, false)]
        [InlineData(false, true, false)]
        [InlineData(false, false, true)]
        public void AuthorizeDll_AnswersOne_WhenAFlagIsSet(bool two, bool plus, bool Two)
        {
            Assert.Equal("1", Authorize(two, plus, Two, out bool qm));
            Assert.False(qm);
        }

        // The licence server's page lists the GUID only in plain text, not in Base64,
        // or the server can't be reached at all: either way the answer is "999".
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AuthorizeDll_Answers999_WhenThePageDoesNotHoldTheGuidInBase64(bool serve)
        {
            int port = FreePort();
            IWebProxy saved = WebRequest.DefaultWebProxy;
            var listener = new HttpListener();
            string requested = null;
            try
            {
                // When serve is false, nothing listens on this port and the connection fails,
                // which must also give "999".
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port + "/");
                if (serve)
                {
                    listener.Prefixes.Add("http://*:" + port + "/");
                    listener.Start();
                    Task.Run(() =>
                    {
                        // GetContext blocks until the first request arrives, and only that one
                        // request is answered.
                        HttpListenerContext context = listener.GetContext();
                        requested = context.Request.Url.AbsolutePath;
                        // The page holds the GUID only as plain text, never its Base64 form.
                        byte[] page = Encoding.UTF8.GetBytes("<html><body>" + Guid + "</body></html>");
                        context.Response.OutputStream.Write(page, 0, page.Length);
                        context.Response.Close();
                    });
                }

                Assert.Equal("999", Authorize(false, false, false, out bool qm));
                Assert.False(qm);
                if (serve)
                    Assert.Equal("/checksystemstatus.html", requested);
            }
            finally
            {
                WebRequest.DefaultWebProxy = saved;
                if (serve)
                    listener.Close();
            }
        }

        /// <summary>
        /// Cases: a JSON resultCode is taken as is, an HTTP status in parentheses gives "404", and
        /// text with neither falls back to "Unknown error".
        /// </summary>
        [Theory]
        [InlineData("{\"resultCode\":\"E42\",\"message\":\"x\"}", "E42")]
        [InlineData("The remote server returned an error: (404) Not Found.", "404")]
        [InlineData("no code here", "Unknown error")]
        public void GetResponse_ReadsTheResultCode(string response, string expected)
        {
            Assert.Equal(expected, AuthorizationService.GetResponse(response));
        }

        [Fact]
        public void Base64Encode_EncodesUtf8()
        {
            // "Grüße" is 7 UTF-8 bytes (ü and ß take two each), which makes 12 Base64 characters
            // including the two padding signs.
            Assert.Equal("R3LDvMOfZQ==", AuthorizationService.Base64Encode("Grüße"));
        }
    }
}
