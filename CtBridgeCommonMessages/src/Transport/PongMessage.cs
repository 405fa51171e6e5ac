/*
 * Data-free transport marker, distinct from BinaryPongMessage, with all instances equal.
 */
namespace CtBridge.Common.Messages.Transport;

public record PongMessage() : IWebSocketMessage;
