/*
 * Binary message whose payload is the single Blocked byte, 0x02.
 */
namespace CtBridge.Common.Messages.Transport;

public record BlockedMessage() : BinaryMessage(new[] {
	(byte)BinaryMessageType.Blocked,
});
