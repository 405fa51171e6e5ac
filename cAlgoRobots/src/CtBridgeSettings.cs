/*
 * Fills Settings with the bridge address and the account details the cBot expects. RobotTests uses
 * the same port and account values.
 */
namespace cAlgo.Robots
{
    /// <summary>
    /// This build's values.
    /// </summary>
    public record CtBridgeSettings : Settings
    {
        public CtBridgeSettings()
        {
            Ip = "127.0.0.1";
            Port = 8181;
            MtAccount = "5001234";
            CtAccount = "1234567";
            CtUsername = "trader";
            CtBroker = "Example Broker";
            LiveOnly = true;
        }
    }
}
