/*
 * Text transport message; Text stays null when it is created without a string.
 */
namespace CtBridge.Common.Messages.Transport;

public record TextMessage() : IWebSocketMessage {
	public TextMessage(string text) : this() => Text = text;

	private readonly string _text = default!;
	public string Text {
		get => _text;
		init => _text = value;
	}
}
