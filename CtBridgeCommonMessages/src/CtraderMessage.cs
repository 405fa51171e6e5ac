/*
 * Base for text messages, which tag themselves with a MessageType string.
 */
namespace CtBridge.Common.Messages;

public class CtraderMessage {
	public CtraderMessage(string type) => MessageType = type;
	public CtraderMessage() : this(string.Empty) { }
	public string MessageType { set; get; }
}
