namespace CtBridge.Common.Messages.Transport;

/// <summary>
/// Marks the frame types exchanged over the WebSocket connection.
/// </summary>
public interface IWebSocketMessage {
}
