/*
 * xUnit tests that run HttpConnector.HttpInterfaceRun over real HTTP against the DeviceServer in
 * the stubs folder. xUnit builds a new instance for each test, so each test gets its own server on
 * its own port. That server is seeded with one licence slot whose key is K-1, and Dispose stops it
 * afterwards. LicenseRequest builds the digest-authenticated licence request; the tests vary its
 * method, password and target port.
 */
using DeviceManager.IParser;
using DeviceManager.Model;
using DeviceStub;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace DeviceManager.Tests
{
    // HttpInterfaceRun against the stand-in device, started here on a free loopback port
    public class HttpConnectorTests : IDisposable
    {
        private readonly int port = FreePort();
        private readonly DeviceServer device;

        public HttpConnectorTests()
        {
            device = new DeviceServer(port, "admin", "secret",
                "{\"aibox\": [{\"no\": 1, \"name\": \"Face\", \"key\": \"K-1\", \"valid\": true, \"info\": \"\"}]}");
            device.Start();
        }

        public void Dispose()
        {
            device.Stop();
        }

        private static int FreePort()
        {
            // Binding to port 0 makes the system choose an unused loopback port, which is read
            // back and then released for the caller.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int freePort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return freePort;
        }

        private HttpSenderModel LicenseRequest(HTTP_TYPE httpType, string strPasswd, int toPort)
        {
            return new HttpSenderModel
            {
                type = HTTP_GET_CGI.SET_ADBOX_LICENSE,
                strUri = string.Format("http://127.0.0.1:{0}/{1}", toPort, HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_ADBOX_LICENSE)),
                strID = "admin",
                strPasswd = strPasswd,
                httpType = httpType,
                httpAuth = HTTP_AUTH.DIGEST
            };
        }

        [Fact]
        public void DigestGetReturnsTheLicenceSlots()
        {
            string strRetResult = "";
            // This passes only if the digest exchange works: the first request draws a 401, and
            // the retry carries the hash built from admin and secret.
            Assert.True(HttpConnector.HttpInterfaceRun(LicenseRequest(HTTP_TYPE.GET, "secret", port), ref strRetResult));
            Assert.Equal("K-1", (string)JsonNode.Parse(strRetResult)[0]["key"]);
        }

        [Fact]
        public void WrongPasswordFails()
        {
            string strRetResult = "";
            // The retry's hash is built from the wrong password, so the server answers 401 again.
            // GetResponse then throws and the method returns false.
            Assert.False(HttpConnector.HttpInterfaceRun(LicenseRequest(HTTP_TYPE.GET, "wrong", port), ref strRetResult));
        }

        [Fact]
        public void PutJsonBodyIsWhatTheNextGetReturns()
        {
            string slots = "[{\"no\":1,\"name\":\"Face\",\"key\":\"K-1\",\"valid\":true,\"info\":\"\"},{\"no\":2,\"name\":\"Car\",\"key\":\"K-2\",\"valid\":true,\"info\":\"x\"}]";
            HttpSenderModel put = LicenseRequest(HTTP_TYPE.PUT, "secret", port);
            // The body must carry the JSON content type, because the server answers 415 to a body
            // of any other type.
            put.bySendBuffer = Encoding.UTF8.GetBytes(slots);
            put.httpConType = HTTP_CONTYPE.JSON;
            string strRetResult = "";
            Assert.True(HttpConnector.HttpInterfaceRun(put, ref strRetResult));

            Assert.True(HttpConnector.HttpInterfaceRun(LicenseRequest(HTTP_TYPE.GET, "secret", port), ref strRetResult));
            // DeepEquals compares the JSON structure, so key order and whitespace in the reply do
            // not matter.
            Assert.True(JsonNode.DeepEquals(JsonNode.Parse(slots), JsonNode.Parse(strRetResult)));
        }

        [Fact]
        public void NobodyListeningFails()
        {
            string strRetResult = "";
            // A newly found port is released at once, so nothing listens there; the connection is
            // refused and the result is false.
            Assert.False(HttpConnector.HttpInterfaceRun(LicenseRequest(HTTP_TYPE.GET, "secret", FreePort()), ref strRetResult));
        }
    }
}
