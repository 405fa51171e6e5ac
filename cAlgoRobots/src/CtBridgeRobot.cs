/*
 * Runs inside cTrader as a cBot that calls CheckAccess with its account details and settings, then
 * connects to the bridge as a WebSocket client over a raw TCP stream. OnStart does the check and
 * the opening handshake, then starts a background thread that reads frames and passes each text or
 * binary payload to Process. SendInfo writes the account details back as one masked text frame.
 * When the connection ends, the thread queues a message and StopBot on the main thread. Buy and
 * Sell become market orders that carry the caller's label.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using cAlgo.API;
using CtBridge.Common;
using CtBridge.Common.Messages;

namespace cAlgo.Robots
{
    [Robot(AccessRights = AccessRights.FullAccess)]
    public class CtBridgeRobot : RobotBase
    {
        /// <summary>
        /// Holds the CtBridgeSettings values: Ip and Port name the bridge, and MtAccount goes into
        /// the info message.
        /// </summary>
        private readonly Settings _settings = new CtBridgeSettings();
        private InfoMessage _infoMessage = null!;
        private bool _stopped;
        private TcpClient? _client;
        private NetworkStream _stream = null!;

        protected override Positions ExistingPositions => Positions;
        protected override History ExistingHistory => History;

        protected override void OnStart()
        {
            // Built once from the running account; SendInfo serializes this same object each time
            // it is called.
            _infoMessage = new InfoMessage
            {
                CtAccount = Account.Number.ToString(),
                CtUsername = Account.UserNickName,
                CtBroker = Account.BrokerName,
                CtAccountType = Account.IsLive ? "Live" : "Demo",
                MtAccount = _settings.MtAccount
            };
            CheckAccess(_infoMessage, _settings);
            // _stopped is set only by StopBot, so if CheckAccess stopped the cBot, OnStart ends
            // here before any connection is tried.
            if (_stopped)
                return;

            // The WebSocket opening handshake; the bridge's frames are read whole on a background thread.
            _client = new TcpClient(_settings.Ip, _settings.Port);
            _stream = _client.GetStream();
            // A fresh 16-byte random key, which base64 turns into 24 characters, as the handshake
            // requires.
            var key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            _stream.Write(Encoding.ASCII.GetBytes($"GET / HTTP/1.1\r\nHost: {_settings.Ip}:{_settings.Port}\r\nUpgrade: websocket\r\n" +
                $"Connection: Upgrade\r\nSec-WebSocket-Key: {key}\r\nSec-WebSocket-Version: 13\r\n\r\n"));
            var response = "";
            // The reply is read one byte at a time up to the blank line that ends its headers, so
            // no byte of the first frame after it is taken here.
            while (!response.EndsWith("\r\n\r\n"))
                response += (char)Read(1)[0];

            // The thread starts only after the handshake, so it begins reading at the first frame;
            // being a background thread, it does not keep the process alive.
            new Thread(ReadMessages) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Disposing the client closes the stream, which ends the reader thread's blocked read.
        /// </summary>
        protected override void OnStop() => _client?.Dispose();

        protected override void SendInfo()
        {
            // A client's frame is masked, and its length takes 7, 16 or 64 bits.
            var payload = Encoding.UTF8.GetBytes(JsonService.Serialize(_infoMessage));
            var length = payload.Length;
            // 0x81 is FIN plus the text opcode. The second byte is the mask bit with either the
            // length itself, or 126 (0xFE) and a 2-byte big-endian length, or 127 (0xFF) and an
            // 8-byte length whose top four bytes stay zero for an int. A 200-byte payload gives 81
            // FE 00 C8.
            byte[] header = length < 126 ? [0x81, (byte)(0x80 | length)]
                : length < 65536 ? [0x81, 0xFE, (byte)(length >> 8), (byte)length]
                : [0x81, 0xFF, 0, 0, 0, 0, (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length];
            var mask = RandomNumberGenerator.GetBytes(4);
            // The frame is the header, then the 4 mask bytes, then each payload byte XORed with
            // mask byte i mod 4, all sent in one write.
            _stream.Write([.. header, .. mask, .. payload.Select((b, i) => (byte)(b ^ mask[i % 4]))]);
        }

        protected override void PrintMessage(string message) => Print(message);

        protected override void StopBot()
        {
            // The flag is set before Stop, so OnStart still sees it when StopBot runs during the
            // access check.
            _stopped = true;
            Stop();
        }

        protected override void Buy(string symbol, double units, string label) => ExecuteMarketOrder(TradeType.Buy, symbol, units, label);

        protected override void Sell(string symbol, double units, string label) => ExecuteMarketOrder(TradeType.Sell, symbol, units, label);

        private void ReadMessages()
        {
            try
            {
                while (true)
                {
                    var header = Read(2);
                    // These are the low 7 bits of the second byte: the length itself when below
                    // 126, otherwise a code for 2 or 8 length bytes to follow. Server frames carry
                    // no mask key, so the payload comes straight after the length.
                    var lengthCode = header[1] & 127;
                    var extendedLength = Read(lengthCode == 126 ? 2 : lengthCode == 127 ? 8 : 0);
                    // The length bytes are folded big-endian, starting from the 7-bit length or
                    // from 0. For 70000, the bytes 00 00 00 00 00 01 11 70 fold to 70000. Read(0)
                    // returns an empty array at once.
                    var payload = Read((int)extendedLength.Aggregate(lengthCode < 126 ? lengthCode : 0L, (length, b) => length << 8 | b));
                    // These are the low 4 bits of the first byte: 8 is close, 1 is text, 2 is
                    // binary. For any other opcode the payload has already been read and is
                    // dropped, which keeps the stream at the start of the next frame.
                    var opcode = header[0] & 15;
                    if (opcode == 8)
                        break;
                    if (opcode == 1)
                        Process(Encoding.UTF8.GetString(payload));
                    if (opcode == 2)
                        Process([.. header, .. extendedLength, .. payload]);
                }
            }
            catch (Exception e) when (e is IOException or ObjectDisposedException)
            {
            }

            // Dropped when the cBot has already stopped.
            BeginInvokeOnMainThread(() =>
            {
                PrintMessage("The bridge closed the connection");
                StopBot();
            });
        }

        /// <summary>
        /// Blocks until exactly count bytes arrive. If the stream ends first, ReadExactly throws
        /// EndOfStreamException, an IOException, which ends the reading loop.
        /// </summary>
        private byte[] Read(int count)
        {
            var bytes = new byte[count];
            _stream.ReadExactly(bytes);
            return bytes;
        }
    }
}
