/*
 * Transport marker with no payload; instances compare equal under record equality.
 */
namespace CtBridge.Common.Messages.Transport;

public record WrongMessage() : IWebSocketMessage;
