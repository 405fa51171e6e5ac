/*
 * Values written as the single payload byte of the fixed binary messages.
 */
namespace CtBridge.Common.Messages.Transport;

public enum BinaryMessageType {
	Pong = 0x01,
	Blocked = 0x02,
}
