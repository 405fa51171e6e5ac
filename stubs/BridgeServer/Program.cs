// A plain stand-in for the bridge server: listens on 127.0.0.1 at the port given as its argument, takes one
// connection, prints each text message it receives and sends each line typed on its input. At the end of
// its input it closes the connection and exits.
using BridgeServer;

using var bridge = new Bridge(int.Parse(args[0]));
await bridge.AcceptAsync();
Console.WriteLine("The cBot connected");
_ = Task.Run(async () => {
	while (await bridge.ReceiveAsync() is { } text)
		Console.WriteLine(text);
});
while (Console.ReadLine() is { } line)
	await bridge.SendAsync(line);
await bridge.CloseAsync();
