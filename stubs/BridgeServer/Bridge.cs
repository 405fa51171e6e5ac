// A plain stand-in for the bridge server, which is not part of this code: one WebSocket connection on
// 127.0.0.1, over HttpListener's WebSocket support.
using System.Net;
using System.Net.WebSockets;
using System.Text;
using CtBridge.Common.Messages.Transport;

namespace BridgeServer;

public sealed class Bridge : IDisposable {
	private readonly HttpListener _listener = new();
	private WebSocket? _socket;

	public Bridge(int port) {
		_listener.Prefixes.Add($"http://127.0.0.1:{port}/");
		_listener.Start();
	}

	public async Task AcceptAsync() {
		var context = await _listener.GetContextAsync();
		_socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
	}

	/// <summary>
	/// The line "blocked" goes as BlockedMessage's byte in a binary message, any other line as a text message.
	/// </summary>
	public Task SendAsync(string line) => line == "blocked"
		? SendAsync(new BlockedMessage().Data)
		: _socket!.SendAsync(Encoding.UTF8.GetBytes(line), WebSocketMessageType.Text, true, default);

	public Task SendAsync(byte[] data) => _socket!.SendAsync(data, WebSocketMessageType.Binary, true, default);

	/// <summary>
	/// The next text message, or null once the connection is closed.
	/// </summary>
	public async Task<string?> ReceiveAsync() {
		var text = new MemoryStream();
		var buffer = new byte[4096];
		try {
			WebSocketReceiveResult result;
			do {
				result = await _socket!.ReceiveAsync(buffer, default);
				if (result.MessageType == WebSocketMessageType.Close)
					return null;
				text.Write(buffer, 0, result.Count);
			} while (!result.EndOfMessage);
		} catch (WebSocketException) {
			return null;
		}

		return Encoding.UTF8.GetString(text.ToArray());
	}

	public Task CloseAsync() => _socket!.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, default);

	public void Dispose() {
		_socket?.Dispose();
		_listener.Close();
	}
}
