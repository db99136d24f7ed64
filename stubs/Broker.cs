#:property Nullable=disable
/*
 * Stand-in for the broker's SOAP 1.2 web service, which can't be had here; it is not the broker. It
 * serves only the Publish operation that BrokerPublisher calls: each request's body is read as that
 * envelope, "DestinationName: TextPayload" is printed, and the answer is 200; a body that is not
 * such an envelope gets 500. It serves until stopped.
 * Run: dotnet run stubs/Broker.cs -- http://127.0.0.1:8080/broker/
 */
using System;
using System.Net;
using System.Xml.Linq;

namespace Solrevia.ApplicationBlocks.Broker.Stubs
{
    /// <summary>
    /// Broker stand-in.
    /// </summary>
    public class Broker
    {
        /// <summary>
        /// Serves the broker's Publish operation.
        /// </summary>
        /// <param name="args">the HttpListener prefix, http://127.0.0.1:8080/broker/ if none</param>
        public static void Main(string[] args)
        {
            XNamespace soap = "http://www.w3.org/2003/05/soap-envelope";
            XNamespace mq = "http://services.solrevia.pt/broker";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:8080/broker/");
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    XElement message = XDocument.Load(context.Request.InputStream).Element(soap + "Envelope")
                        .Element(soap + "Body").Element(mq + "Publish").Element(mq + "BrokerMessage");
                    Console.WriteLine(message.Element(mq + "DestinationName").Value + ": " + message.Element(mq + "TextPayload").Value);
                }
                catch (Exception)
                {
                    // Not XML, or a missing element of the envelope.
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }
    }
}
