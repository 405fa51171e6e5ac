/*
 * Positions-tagged message that keeps the given CtPosition sequence as passed, without copying it.
 */
using System.Collections.Generic;

namespace CtBridge.Common.Messages;

public class PositionsMessage : CtraderMessage {
	public PositionsMessage(IEnumerable<CtPosition> positions) : base(TextMessageType.Positions) {
		Positions = positions;
	}

	public IEnumerable<CtPosition> Positions { init; get; }
}
