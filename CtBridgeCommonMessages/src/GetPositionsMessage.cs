/*
 * Request with no payload, tagged with the GetPositions type string.
 */
namespace CtBridge.Common.Messages;

public class GetPositionsMessage : CtraderMessage {
	public GetPositionsMessage() : base(TextMessageType.GetPositions) { }
}
