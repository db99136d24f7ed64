/*
 * Tests for BrokerPublisher. An HttpListener on 127.0.0.1 plays the broker: it takes one request,
 * hands it to the test's answer, and the test publishes to it meanwhile.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace Solrevia.ApplicationBlocks.Broker.Tests
{
    /// <summary>
    /// Publish job, argument checks and swallowed transport failures.
    /// </summary>
    public class BrokerPublisherTests
    {
        [Fact]
        public void PublishPostsSoapEnvelopeWithTopicAndMessage()
        {
            string message = "a<b & \"c\" 'd'>";
            string method = null, contentType = null, body = null;
            Serve(context =>
            {
                method = context.Request.HttpMethod;
                contentType = context.Request.ContentType;
                body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.Close();
            }, endpoint => BrokerPublisher.Publish("orders", message, endpoint));

            Assert.Equal("POST", method);
            Assert.Equal("application/soap+xml; charset=utf-8", contentType);
            XNamespace soap = "http://www.w3.org/2003/05/soap-envelope";
            XNamespace mq = "http://services.solrevia.pt/broker";
            XElement brokerMessage = XDocument.Parse(body).Element(soap + "Envelope").Element(soap + "Body")
                .Element(mq + "Publish").Element(mq + "BrokerMessage");
            Assert.Equal("orders", brokerMessage.Element(mq + "DestinationName").Value);
            Assert.Equal(message, brokerMessage.Element(mq + "TextPayload").Value);
        }

        [Theory]
        [InlineData(null, "m", "e", "topic")]
        [InlineData("", "m", "e", "topic")]
        [InlineData("t", null, "e", "message")]
        [InlineData("t", "", "e", "message")]
        [InlineData("t", "m", null, "endpoint")]
        [InlineData("t", "m", "", "endpoint")]
        [InlineData(null, null, null, "topic")]
        public void EmptyArgumentThrowsNamingFirstMissing(string topic, string message, string endpoint, string name)
        {
            ArgumentNullException error = Assert.Throws<ArgumentNullException>(() => BrokerPublisher.Publish(topic, message, endpoint, 1000));
            Assert.Equal(name, error.ParamName);
        }

        [Fact]
        public void TransportFailuresAreSwallowed()
        {
            // Nothing listens on the endpoint.
            BrokerPublisher.Publish("t", "m", Endpoint(), 1000);
            // The broker answers with an error status.
            Serve(context =>
            {
                context.Response.StatusCode = 500;
                context.Response.Close();
            }, endpoint => BrokerPublisher.Publish("t", "m", endpoint, 1000));
            // The broker never answers; the timeout ends the wait.
            Stopwatch watch = Stopwatch.StartNew();
            Serve(context => { }, endpoint => BrokerPublisher.Publish("t", "m", endpoint, 300));
            Assert.True(watch.ElapsedMilliseconds < 5000);
        }

        /// <summary>
        /// A broker endpoint on a loopback port that is free now.
        /// </summary>
        private static string Endpoint()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port + "/broker/";
        }

        /// <summary>
        /// Listens on a new endpoint, runs publish against it and hands the one request to answer.
        /// </summary>
        private static void Serve(Action<HttpListenerContext> answer, Action<string> publish)
        {
            string endpoint = Endpoint();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(endpoint);
                listener.Start();
                Task served = listener.GetContextAsync().ContinueWith(context => answer(context.Result));
                publish(endpoint);
                Assert.True(served.Wait(5000), "the broker got no request");
            }
        }
    }
}
