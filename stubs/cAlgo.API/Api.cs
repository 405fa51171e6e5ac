// A plain stand-in for cAlgo.API, the Automate API that cTrader hands to every cBot it runs. cTrader, the
// host program, is not on this machine: this holds only the members the cBot calls, over an account kept
// in memory, and Robot.Run plays the host's part. Trade operations, Print and MessageBox write to the console.
using System.Collections;
using System.Collections.Concurrent;

namespace cAlgo.API;

public enum RunningMode { RealTime, SilentBacktesting }

public enum TradeType { Buy, Sell }

public enum AccessRights { FullAccess }

[AttributeUsage(AttributeTargets.Class)]
public class RobotAttribute : Attribute {
	public AccessRights AccessRights { get; set; }
}

public record Account(int Number, string UserNickName, string BrokerName, bool IsLive);

public record HistoricalTrade(string Label);

public class History {
	internal List<HistoricalTrade> Trades { get; } = new();

	public HistoricalTrade? FindLast(string label) => Trades.FindLast(trade => trade.Label == label);
}

public class Position(Positions positions, string label, string symbolName, TradeType tradeType, double volume) {
	public string Label => label;
	public string SymbolName => symbolName;
	public TradeType TradeType => tradeType;
	public double VolumeInUnits { get; private set; } = volume;

	public void ModifyVolume(double units) {
		VolumeInUnits = units;
		Console.WriteLine($"Modified {this}");
	}

	public void Close() => positions.Close(this);

	public override string ToString() => $"{TradeType} {VolumeInUnits} {SymbolName}, label {Label}";
}

public class Positions : IEnumerable<Position> {
	private readonly List<Position> _open = new();
	internal History History { get; } = new();

	public Position? Find(string label) => _open.Find(position => position.Label == label);

	internal void Open(Position position) {
		_open.Add(position);
		Console.WriteLine($"Opened {position}");
	}

	internal void Close(Position position) {
		_open.Remove(position);
		History.Trades.Add(new HistoricalTrade(position.Label));
		Console.WriteLine($"Closed {position}");
	}

	/// <summary>
	/// Walks the positions open now, so a position may be closed inside the loop.
	/// </summary>
	public IEnumerator<Position> GetEnumerator() => _open.ToList().GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public static class MessageBox {
	public static void Show(string text) => Console.WriteLine(text);
}

public abstract class Robot {
	private readonly BlockingCollection<Action> _actions = new();

	public Account Account { get; set; } = default!;
	public RunningMode RunningMode { get; set; }
	public Positions Positions { get; } = new();
	public History History => Positions.History;

	protected virtual void OnStart() { }
	protected virtual void OnStop() { }

	public void Print(string message) => Console.WriteLine(message);

	public void ExecuteMarketOrder(TradeType tradeType, string symbolName, double volume, string label) =>
		Positions.Open(new Position(Positions, label, symbolName, tradeType, volume));

	public void Stop() => _actions.CompleteAdding();

	public void BeginInvokeOnMainThread(Action action) {
		try {
			_actions.Add(action);
		} catch (InvalidOperationException) {
			// Stopped: the action is dropped.
		}
	}

	/// <summary>
	/// The host's part: OnStart, then the queued actions in order on this thread until Stop, then OnStop.
	/// </summary>
	public void Run() {
		OnStart();
		foreach (var action in _actions.GetConsumingEnumerable()) {
			if (_actions.IsAddingCompleted)
				break;
			action();
		}

		OnStop();
	}
}
