/*
 * Holds the connection target and the expected account details that the access checks compare
 * against.
 */
namespace cAlgo.Robots
{
    /// <summary>
    /// Text fields default to empty, so an unset field skips its check.
    /// </summary>
    public record Settings
    {
        public string Ip { get; protected init; } = "";

        public int Port { get; protected init; }

        public string MtAccount { get; protected init; } = "";

        public string CtUsername { get; protected init; } = "";

        public string CtBroker { get; protected init; } = "";

        public string CtAccount { get; protected init; } = "";

        public bool LiveOnly { get; protected init; }
    }
}
