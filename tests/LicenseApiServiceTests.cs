using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LicenseManagerForRvt.Helpers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LicenseManagerForRvt.Tests
{
    /// <summary>
    /// Starts the licence server's stand-in and points LICENSE_API_BASE_URL at it. BaseInfo reads
    /// ApiBaseUrl once, so every test that touches BaseInfo belongs to the class below, behind this fixture.
    /// </summary>
    public class LicenseServerFixture
    {
        public LicenseServerFixture()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            var listener = LicenseServer.Program.Start(port);
            // Serve loops forever, so it runs on a background thread that won't keep the test
            // process alive.
            new Thread(() => LicenseServer.Program.Serve(listener)) { IsBackground = true }.Start();
            Environment.SetEnvironmentVariable("LICENSE_API_BASE_URL", $"http://localhost:{port}");
        }
    }

    /// <summary>
    /// xUnit builds the fixture once before this class's tests, so the server and URL exist for
    /// each of them.
    /// </summary>
    public class LicenseApiServiceTests : IClassFixture<LicenseServerFixture>
    {
        [Fact]
        public async Task ActivateGivesNoLicenceAndTheRefusalOfItsGetFallback()
        {
            var (license, message) = await new LicenseApiService().ActivateLicenseAsync("KEY 1", "pc");

            Assert.Null(license);
            // The key's space is escaped as %20 in the GET path the refusal names.
            Assert.Contains("GET /licenses/activate/KEY%201", message);
        }

        [Fact]
        public async Task RetrieveGivesNoLicenceAndTheHttpStatus()
        {
            var (license, message) = await new LicenseApiService().RetrieveLicenseAsync("KEY");

            Assert.Null(license);
            Assert.Equal("HTTP 403 Forbidden", message);
        }

        [Fact]
        public async Task TrialGivesNoKey()
        {
            Assert.Equal((false, string.Empty), await new LicenseApiService().GenerateTrialAsync());
        }

        [Fact]
        public async Task PingFailsWithTheServersMessageAndBody()
        {
            var (pinged, message, body) = await new LicenseApiService().PingAsync("KEY");

            Assert.False(pinged);
            Assert.Contains("POST /products/ping", body);
            Assert.Equal($"❌ {(string)JObject.Parse(body)["message"]}", message);
        }

        [Fact]
        public void FormatJsonIndentsJsonAndPassesOtherTextThrough()
        {
            string nl = Environment.NewLine;
            // JSON comes back indented two spaces with platform newlines, and whitespace-only
            // input gives an empty string.
            Assert.Equal($"{{{nl}  \"a\": 1{nl}}}", BaseInfo.FormatJson("{\"a\":1}"));
            Assert.Equal(string.Empty, BaseInfo.FormatJson("  "));
            Assert.Equal("HTTP 403 Forbidden", BaseInfo.FormatJson("HTTP 403 Forbidden"));
        }
    }
}
