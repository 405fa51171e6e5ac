/*
 * Binary message whose payload is the single Pong byte, 0x01.
 */
namespace CtBridge.Common.Messages.Transport;

public record BinaryPongMessage() : BinaryMessage(new[] {
	(byte)BinaryMessageType.Pong,
});
