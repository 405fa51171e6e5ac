/*
 * Tests JsonService on cTrader messages. A PositionsMessage and an InfoMessage each read back
 * unchanged, and when read as the base CtraderMessage they give their MessageType. Cyrillic text
 * stays readable in the JSON while angle brackets are escaped, and Escape on its own leaves markup
 * as it is.
 */
using CtBridge.Common;
using CtBridge.Common.Messages;
using Xunit;

namespace Tests;

public class JsonServiceTests {
	[Fact]
	public void PositionsMessageRoundTripsWithItsTypeFirst() {
		CtPosition[] positions = [
			new() { Id = 1, Symbol = "EURUSD", Price = 1.1, Type = 0, LotSize = 100000, Lots = 0.5, Date = "2026-12-14" },
			new() { Id = 2, Symbol = "XAUUSD", Price = 2000, Type = 1, LotSize = 100, Lots = 2, Date = "2026-12-13" },
		];

		var json = JsonService.Serialize(new PositionsMessage(positions));

		// The same JSON, read as the base CtraderMessage, still yields the concrete message's type
		// name.
		Assert.Equal("Positions", JsonService.Deserialize<CtraderMessage>(json)!.MessageType);
		Assert.Equal(positions, JsonService.Deserialize<PositionsMessage>(json)!.Positions);
	}

	[Fact]
	public void InfoMessageKeepsCyrillicReadableAndEscapesMarkup() {
		var info = new InfoMessage { CtUsername = "Иван <b>", CtBroker = "Брокер", CtAccount = "42", CtAccountType = "Live", MtAccount = "7" };

		var json = JsonService.Serialize(info);

		Assert.Contains("\"CtUsername\":\"Иван \\u003Cb\\u003E\"", json);
		Assert.Equal("Info", JsonService.Deserialize<CtraderMessage>(json)!.MessageType);
		var read = JsonService.Deserialize<InfoMessage>(json)!;
		Assert.Equal((info.CtUsername, info.CtBroker, info.CtAccount, info.CtAccountType, info.MtAccount),
			(read.CtUsername, read.CtBroker, read.CtAccount, read.CtAccountType, read.MtAccount));
	}

	[Fact]
	public void EscapeLeavesMarkupAndPlusAsTheyAre() {
		// Unlike the serializer's output, Escape leaves <, & and + unchanged.
		Assert.Equal("a<b&c+d", JsonService.Escape("a<b&c+d").ToString());
	}
}
