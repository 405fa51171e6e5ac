/*
 * Transport message wrapping raw bytes; record equality compares Data by reference, not by
 * content.
 */
namespace CtBridge.Common.Messages.Transport;

public record BinaryMessage(byte[] Data) : IWebSocketMessage;
