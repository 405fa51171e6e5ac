/*
 * Transport marker carrying no data; all instances are equal as records.
 */
namespace CtBridge.Common.Messages.Transport;

public record PingMessage() : IWebSocketMessage;
