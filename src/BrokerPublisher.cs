/*
 * Builds a SOAP 1.2 envelope as a string and POSTs it as UTF-8 with HttpWebRequest. The
 * three-argument Publish forwards to the four-argument one, which validates its arguments, writes
 * the request body, then requests and discards the response. Only the argument checks can throw to
 * the caller.
 */
using System;
using System.Net;
using System.Security;
using System.Text;
using System.IO;

namespace Solrevia.ApplicationBlocks.Broker
{
    /// <summary>
    /// Publisher
    /// </summary>
    public class BrokerPublisher
    {
        /// <summary>
        /// The private constructor stops instances from being created, so callers use only the
        /// static Publish methods.
        /// </summary>
        private BrokerPublisher() { }

        /// <summary>
        /// Publisher for broker.
        /// </summary>
        /// <param name="topic">the tipic name</param>
        /// <param name="message">string the message content</param>
        /// <param name="endpoint">string the service endpoint</param>
        public static void Publish(string topic, string message, string endpoint)
        {
            // Forwards to the full overload, so the same argument checks apply; 2000 is read as
            // milliseconds by HttpWebRequest.Timeout.
            Publish(topic, message, endpoint, 2000);
        }

        /// <summary>
        /// Publisher for broker.
        /// </summary>
        /// <param name="topic">the tipic name</param>
        /// <param name="message">string the message content</param>
        /// <param name="endpoint">string the service endpoint</param>
        /// <param name="timeout">int webrequest timeout</param>
        public static void Publish(string topic, string message, string endpoint, int timeout)
        {
            // IsNullOrEmpty means an empty string also throws ArgumentNullException. The checks
            // run in order, so when every argument is missing only "topic" is reported.
            if (string.IsNullOrEmpty(topic))
            {
                throw new ArgumentNullException("topic");
            }
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentNullException("message");
            }
            if (string.IsNullOrEmpty(endpoint))
            {
                throw new ArgumentNullException("endpoint");
            }

            HttpWebRequest httpWebRequest = null;
            StreamReader strmRdrResponse = null;
            Stream reqStream = null;
            try
            {
                // Creates the request object hitting the URL  
                httpWebRequest = (HttpWebRequest)WebRequest.Create(endpoint);

                // Set values to the request header  
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/soap+xml; charset=utf-8";
                // This timeout covers GetRequestStream and GetResponse; on expiry a WebException
                // is raised and the catch below takes it.
                httpWebRequest.Timeout = timeout;

                string postData = "<soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:mq=\"http://services.solrevia.pt/broker\">";
                postData += "<soap:Body>";
                postData += "<mq:Publish>";
                postData += "<mq:BrokerMessage>";
                postData += "<mq:DestinationName>" + topic + "</mq:DestinationName>";
                postData += "<mq:TextPayload>";
                // SecurityElement.Escape turns <, >, &, quote and apostrophe into entities, so
                // "a<b" is sent as "a&lt;b" and cannot break the XML.
                postData += SecurityElement.Escape(message);
                postData += "</mq:TextPayload>";
                postData += "</mq:BrokerMessage>";
                postData += "</mq:Publish>";
                postData += "</soap:Body>";
                postData += "</soap:Envelope>";
                // The body must be written and the stream disposed before GetResponse is called,
                // which sends the request.
                using (reqStream = httpWebRequest.GetRequestStream())
                {
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(postData);
                    reqStream.Write(data, 0, data.Length);
                }
                // The response is disposed at once and its body never read; a non-success HTTP
                // status makes GetResponse throw a WebException.
                using (httpWebRequest.GetResponse())
                {
                }
            }
            catch { }
            finally
            {
                if (strmRdrResponse != null)
                {
                    strmRdrResponse.Close();
                    strmRdrResponse = null;
                }
                // By this point the using block may already have disposed the stream; calling
                // Close again is allowed.
                if (reqStream != null)
                {
                    reqStream.Close();
                    reqStream = null;
                }
                if (httpWebRequest != null)
                {
                    httpWebRequest = null;
                }
            }
        }
    }
}
