/*
 * Transport marker with no data, so any two instances compare equal.
 */
namespace CtBridge.Common.Messages.Transport;

public record ConnectionClosedMessage() : IWebSocketMessage;
