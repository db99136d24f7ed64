#:project ../src/BrokerPublisher.csproj
/*
 * The library's example: publishes one message to a topic.
 * Run: dotnet run example/Publish.cs -- TOPIC MESSAGE ENDPOINT [TIMEOUT]
 */
namespace Solrevia.ApplicationBlocks.Broker.Example
{
    /// <summary>
    /// Example publisher.
    /// </summary>
    public class Publish
    {
        /// <summary>
        /// Publishes args[1] to topic args[0] at endpoint args[2], with the timeout args[3] if given.
        /// </summary>
        /// <param name="args">TOPIC MESSAGE ENDPOINT [TIMEOUT]</param>
        public static void Main(string[] args)
        {
            if (args.Length > 3)
            {
                BrokerPublisher.Publish(args[0], args[1], args[2], int.Parse(args[3]));
            }
            else
            {
                BrokerPublisher.Publish(args[0], args[1], args[2]);
            }
        }
    }
}
