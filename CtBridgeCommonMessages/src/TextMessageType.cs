/*
 * String tags that message subclasses pass into CtraderMessage.MessageType to identify themselves.
 */
namespace CtBridge.Common.Messages;

public static class TextMessageType {
	public const string Info = "Info";
	public const string GetPositions = "GetPositions";
	public const string Positions = "Positions";

	public const string GetInfo = "GetInfo";
}
