/*
 * Data-free transport marker whose instances all compare equal as records.
 */
namespace CtBridge.Common.Messages.Transport;

public record EmptyMessage() : IWebSocketMessage;
