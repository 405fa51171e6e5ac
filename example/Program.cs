// Does cTrader's part: runs CtBridgeRobot in RealTime mode for the account given on the command line
// (number, user nick name, broker, Live or Demo) until it stops.
using cAlgo.API;
using cAlgo.Robots;

new CtBridgeRobot { Account = new Account(int.Parse(args[0]), args[1], args[2], args[3] == "Live") }.Run();
