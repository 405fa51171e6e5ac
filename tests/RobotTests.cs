using BridgeServer;
using cAlgo.API;
using cAlgo.Robots;
using CtBridge.Common;
using CtBridge.Common.Messages;
using CtBridge.Common.Messages.Transport;
using Xunit;

// The cBot's settings name one port, so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

public class RobotTests {
	/// <summary>
	/// This account matches every value in CtBridgeSettings, so the access check passes.
	/// </summary>
	private readonly CtBridgeRobot _robot = new() { Account = new Account(1234567, "trader", "Example Broker", true) };
	private readonly StringWriter _output = new();

	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own empty output.
	/// </summary>
	public RobotTests() => Console.SetOut(_output);

	/// <summary>
	/// Runs the cBot against the bridge, plays the session, then closes the connection and waits, for ten
	/// seconds at most, for the cBot to stop.
	/// </summary>
	private async Task Run(Func<Bridge, Task> session) {
		using var bridge = new Bridge(8181);
		// The listener was started in the Bridge constructor, so the cBot's TCP connect in OnStart
		// finds it before AcceptAsync runs.
		var running = Task.Run(_robot.Run);
		await Task.Run(async () => {
			await bridge.AcceptAsync();
			await session(bridge);
			await bridge.CloseAsync();
			// Waiting for Run to return makes sure the positions and output are final before
			// asserting; WaitAsync throws TimeoutException after ten seconds.
			await running;
		}).WaitAsync(TimeSpan.FromSeconds(10));
	}

	private static async Task<InfoMessage> GetInfo(Bridge bridge) {
		await bridge.SendAsync("{\"MessageType\":\"GetInfo\"}");
		return JsonService.Deserialize<InfoMessage>((await bridge.ReceiveAsync())!)!;
	}

	private static string Positions(params CtPosition[] positions) => JsonService.Serialize(new PositionsMessage(positions));

	/// <summary>
	/// The label is the id and LotSize is 1000, so lots map to units times 1000: 2 lots are 2000
	/// units.
	/// </summary>
	private static CtPosition Position(long id, int type, double lots) =>
		new() { Id = id, Symbol = $"S{id}", Type = type, LotSize = 1000, Lots = lots };

	/// <summary>
	/// Each row breaks one check, and only its reason is printed. The TRADER row fails on the
	/// broker and the lower-case broker row fails on the account type, so those name comparisons
	/// ignore case.
	/// </summary>
	[Theory]
	[InlineData(1, "trader", "Example Broker", true, RunningMode.RealTime, "Account number mismatch. Current value: 1")]
	[InlineData(1234567, "bob", "Example Broker", true, RunningMode.RealTime, "Username mismatch. Current value: bob")]
	[InlineData(1234567, "TRADER", "Other", true, RunningMode.RealTime, "Broker mismatch. Current value: Other")]
	[InlineData(1234567, "trader", "example broker", false, RunningMode.RealTime, "Account type mismatch. Current value: Demo")]
	[InlineData(1234567, "trader", "Example Broker", true, RunningMode.SilentBacktesting, "Backtesting of this cBot is prohibited")]
	public void AnyOtherAccountOrModeStopsBeforeConnecting(int number, string user, string broker, bool isLive, RunningMode mode, string reason) {
		// No bridge listens here, so a connection attempt would throw.
		new CtBridgeRobot { Account = new Account(number, user, broker, isLive), RunningMode = mode }.Run();

		Assert.Equal(reason, _output.ToString().Trim());
	}

	[Fact]
	public async Task GetInfoIsAnsweredWithTheAccount() {
		InfoMessage info = null!;
		await Run(async bridge => info = await GetInfo(bridge));

		Assert.Equal(("1234567", "trader", "Example Broker", "Live", "5001234"),
			(info.CtAccount, info.CtUsername, info.CtBroker, info.CtAccountType, info.MtAccount));
	}

	[Fact]
	public async Task PositionsAreMirrored() {
		await Run(async bridge => {
			// The first message opens 1 as Buy and 2 and 3 as Sell; type 2 never appears at the
			// end. Position 1 later grows from 0.5 to 1 lot, 3 drops out and then comes back.
			await bridge.SendAsync(Positions(Position(1, 0, 0.5), Position(2, 1, 2), Position(3, 1, 1), Position(4, 2, 1)));
			await bridge.SendAsync(Positions(Position(1, 0, 1), Position(2, 1, 2), Position(4, 2, 1)));
			await bridge.SendAsync(Positions(Position(1, 0, 1), Position(2, 1, 2), Position(3, 1, 1), Position(4, 2, 1)));
		});

		// Position 3 is closed into History and not reopened when it reappears, and id 4 with type
		// 2 opens nothing.
		Assert.Equal([("1", TradeType.Buy, "S1", 1000.0), ("2", TradeType.Sell, "S2", 2000.0)],
			_robot.Positions.Select(p => (p.Label, p.TradeType, p.SymbolName, p.VolumeInUnits)));
		Assert.NotNull(_robot.History.FindLast("3"));
	}

	[Theory]
	[InlineData(1)]
	[InlineData(200)]
	[InlineData(70000)]
	public async Task BlockedShowsTheAlertAndTheCBotKeepsRunning(int length) {
		// The lengths 1, 200 and 70000 reach the 7-bit, 16-bit and 64-bit length forms of the
		// cBot's frame reader.
		var data = new byte[length];
		data[0] = (byte)BinaryMessageType.Blocked;
		await Run(async bridge => {
			await bridge.SendAsync(data);
			await bridge.SendAsync(Positions(Position(1, 0, 1)));
		});

		Assert.Contains("Your access to this cBot has been blocked.", _output.ToString());
		Assert.Single(_robot.Positions);
	}

	[Fact]
	public async Task MessagesThatFailToParseOrHaveNoKnownTypeAreIgnored() {
		InfoMessage? info = null;
		await Run(async bridge => {
			// These are empty JSON, a null type, an unknown type, non-JSON text and a Positions
			// message with the wrong shape; the GetInfo reply after them shows reading goes on.
			string[] ignored = ["{}", "{\"MessageType\":null}", "{\"MessageType\":\"Unknown\"}", "hello", "{\"MessageType\":\"Positions\",\"Positions\":5}"];
			foreach (var message in ignored)
				await bridge.SendAsync(message);
			info = await GetInfo(bridge);
		});

		Assert.NotNull(info);
	}
}
