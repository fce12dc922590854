/*
 * Tests the DalneRa API's two transport options against real processes. The authentication test
 * starts the SignIn program first and waits until it listens. It then points the service's OAuth2
 * settings at that program, so logins are checked against its realm, client and user list. The
 * HTTPS test writes a self-signed certificate into the working folder and runs the service and its
 * measurement generator over TLS on one port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using Xunit;
using static Braroro.Elvovia.TC.Omnia.Tests.DalneRaService;

namespace Braroro.Elvovia.TC.Omnia.Tests
{
    public class SignInTests
    {
        [Fact]
        public void Authentication_LoginGivesATokenThatTheMeasurementApiChecks()
        {
            var folder = ServiceProcess.NewFolder();
            int signInPort = FreePort();
            // SignIn:Users:operator sets the password of user operator to right. The login calls
            // below try both this password and a wrong one.
            using var signIn = new ServiceProcess("SignIn", folder, new Dictionary<string, string>
            {
                ["Urls"] = $"http://localhost:{signInPort}",
                ["SignIn:Realm"] = "omnia",
                ["SignIn:ClientId"] = "dalnera",
                ["SignIn:ClientSecret"] = "secret",
                ["SignIn:Users:operator"] = "right",
            });
            Assert.True(signIn.WaitFor("Now listening on"), signIn.Output);
            int port = FreePort();
            // Realm, client id and secret must match the SignIn settings above for a login to
            // succeed.
            using var service = Start(folder, port, ("RestServer:UseAuthentication", "true"), ("OAuth2:BaseAddress", $"http://localhost:{signInPort}/"),
                ("OAuth2:Realm", "omnia"), ("OAuth2:ClientId", "dalnera"), ("OAuth2:ClientSecretId", "secret"));
            using var client = new HttpClient { BaseAddress = new Uri($"http://localhost:{port}/") };

            Assert.Equal(HttpStatusCode.Unauthorized, Post(client, "api/login", "{\"Username\":\"operator\",\"Password\":\"wrong\"}").StatusCode);
            var login = Post(client, "api/login", "{\"Username\":\"operator\",\"Password\":\"right\"}");
            Assert.Equal(HttpStatusCode.OK, login.StatusCode);
            var body = JObject.Parse(login.Content.ReadAsStringAsync().Result);
            string token = (string)body["token"];
            Assert.False(string.IsNullOrEmpty(token));
            // A successful login returns both a non-empty token and a positive expiresIn.
            Assert.True((int)body["expiresIn"] > 0);

            // With authentication on, even the plain GET needs a Token header. A request with no
            // header and one with the value 0000 both get 401, while the token from login gets the
            // normal answer.
            Assert.Equal(HttpStatusCode.Unauthorized, client.GetAsync("api/measurements").Result.StatusCode);
            var wrongToken = new HttpRequestMessage(HttpMethod.Get, "api/measurements") { Headers = { { "Token", "0000" } } };
            Assert.Equal(HttpStatusCode.Unauthorized, client.Send(wrongToken).StatusCode);
            var withToken = new HttpRequestMessage(HttpMethod.Get, "api/measurements") { Headers = { { "Token", token } } };
            Assert.Equal("API Works", client.Send(withToken).Content.ReadAsStringAsync().Result);

            string readings = "[" + Reading(1001, DateTime.UtcNow, 72) + "]";
            // Posting readings without the token is rejected. The same body sent with the token is
            // accepted and published once.
            Assert.Equal(HttpStatusCode.Unauthorized, Post(client, "api/measurements", readings).StatusCode);
            Assert.Equal(HttpStatusCode.OK, Post(client, "api/measurements", readings, token).StatusCode);
            Assert.True(service.WaitFor("1 Measurements sent on RealTime"), service.Output);
            Assert.Single(Topic(folder, "daltavan.realtime"));
        }

        [Fact]
        public void Https_ServesTheApiAndTheGeneratorPostsOverIt()
        {
            var folder = ServiceProcess.NewFolder();
            // A new 2048-bit RSA key signs a CN=localhost certificate valid from yesterday to
            // tomorrow. It is exported as a password-protected PFX, which the service loads
            // through the HttpsCertificate settings.
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
                File.WriteAllBytes(Path.Combine(folder, "server.pfx"), certificate.Export(X509ContentType.Pfx, "pfx-password"));
            }
            File.WriteAllText(Path.Combine(folder, "input.json"), "[" + Reading(1001, DateTime.UtcNow, 72) + "]");
            int port = FreePort();

            using var service = Start(folder, port, ("RestServer:UseHttps", "true"), ("RestServer:HttpsCertificatePath", Path.Combine(folder, "server.pfx")),
                ("RestServer:HttpsCertificatePassword", "pfx-password"), ("DaltavanMeasurementGenerator:Enabled", "true"),
                ("DaltavanMeasurementGenerator:Timer:DueTime", "00:00:01"), ("DaltavanMeasurementGenerator:Timer:Period", "01:00:00"),
                ("DaltavanMeasurementGenerator:InputFilePath", "input.json"), ("DaltavanMeasurementGenerator:BypassHttps", "true"),
                ("DaltavanMeasurementGenerator:BaseAddress", $"https://localhost:{port}/"));
            // The test client accepts the self-signed certificate made above, in the same way the
            // generator does through BypassHttps.
            using var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator };
            using var client = new HttpClient(handler);

            Assert.Equal("API Works", client.GetStringAsync($"https://localhost:{port}/api/measurements").Result);
            // After its one-second due time, the generator reads the single reading from
            // input.json and posts it over HTTPS to the same service.
            Assert.True(service.WaitFor("Send 1 measurements to REST API"), service.Output);
            Assert.True(service.WaitFor("1 Measurements sent on RealTime"), service.Output);
        }
    }
}
