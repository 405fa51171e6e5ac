/*
 * Trading position data carried inside a PositionsMessage: a record whose Id can be set only at
 * creation, while every other field stays settable afterwards.
 */
namespace CtBridge.Common.Messages;

public record CtPosition {
	private readonly long _id;
	private string _symbol = string.Empty;
	private double _price;
	private int _type;
	private double _lotSize;
	private double _lots;
	/// <summary>
	/// Date starts as null despite its non-nullable type and stays null until a caller sets it.
	/// </summary>
	private string _date = default!;

	public long Id {
		get => _id;
		init => _id = value;
	}

	public string Symbol {
		get => _symbol;
		set => _symbol = value;
	}

	public double Price {
		get => _price;
		set => _price = value;
	}

	public int Type {
		get => _type;
		set => _type = value;
	}

	public double LotSize {
		get => _lotSize;
		set => _lotSize = value;
	}

	public double Lots {
		get => _lots;
		set => _lots = value;
	}

	public string Date {
		get => _date;
		set => _date = value;
	}
}
