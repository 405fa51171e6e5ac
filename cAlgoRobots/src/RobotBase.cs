/*
 * Mirrors a list of incoming position snapshots onto the account the robot runs on. A subclass
 * passes text and binary messages to the two Process overloads. A text message either triggers
 * SendInfo or, for a positions list, schedules ProcessPositions on the main thread; a binary
 * message of the blocked type shows a notice there. ProcessPositions uses each incoming Id as the
 * label of its local copy, then opens, resizes or closes local positions until they match the
 * list. CheckAccess stops the robot when account details or the running mode do not fit the given
 * Settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using cAlgo.API;
using CtBridge.Common;
using CtBridge.Common.Messages;
using CtBridge.Common.Messages.Transport;

namespace cAlgo.Robots
{
    /// <summary>
    /// Subclasses supply the platform calls for trading, logging and stopping, so this class keeps
    /// only the matching logic.
    /// </summary>
    public abstract class RobotBase : Robot
    {
        #region Abstract definitions

        protected abstract void SendInfo();
        protected abstract void PrintMessage(string message);
        protected abstract void StopBot();
        protected abstract void Buy(string symbol, double units, string label);
        protected abstract void Sell(string symbol, double units, string label);
        protected abstract Positions ExistingPositions { get; }
        protected abstract History ExistingHistory { get; }

        #endregion

        #region Protected members

        /// <summary>
        /// Checks run in order, and the first one that fails prints its reason, stops the robot and
        /// returns. An empty or whitespace setting skips its check. Values are trimmed and compared
        /// without case, so a setting of " abc " matches an account of "ABC".
        /// </summary>
        protected void CheckAccess(InfoMessage infoMessage, Settings settings)
        {
            if (!string.IsNullOrWhiteSpace(settings.CtAccount)
                && !settings.CtAccount.Trim().Equals(infoMessage.CtAccount, StringComparison.InvariantCultureIgnoreCase))
            {
                PrintMessage($"Account number mismatch. Current value: {infoMessage.CtAccount}");
                StopBot();
                return;
            }

            if (!string.IsNullOrWhiteSpace(settings.CtUsername)
                && !settings.CtUsername.Trim().Equals(infoMessage.CtUsername, StringComparison.InvariantCultureIgnoreCase))
            {
                PrintMessage($"Username mismatch. Current value: {infoMessage.CtUsername}");
                StopBot();
                return;
            }

            if (!string.IsNullOrWhiteSpace(settings.CtBroker)
                && !settings.CtBroker.Trim().Equals(infoMessage.CtBroker, StringComparison.InvariantCultureIgnoreCase))
            {
                PrintMessage($"Broker mismatch. Current value: {infoMessage.CtBroker}");
                StopBot();
                return;
            }

            if (settings.LiveOnly && infoMessage.CtAccountType != "Live")
            {
                PrintMessage($"Account type mismatch. Current value: Demo");
                StopBot();
                return;
            }

            // This check runs even when every setting matches, so any run outside real time, such
            // as a backtest, is stopped.
            if (RunningMode != RunningMode.RealTime)
            {
                PrintMessage("Backtesting of this cBot is prohibited");
                StopBot();
                return;
            }
        }

        /// <summary>
        /// The message is read once for its type and again as the full positions shape. A message
        /// with no type, an unhandled type or invalid JSON is dropped with no reply.
        /// </summary>
        protected void Process(string message)
        {
            try
            {
                var commonMessage = JsonService.Deserialize<CtraderMessage>(message);
                if (commonMessage is not { MessageType: not null })
                    return;

                switch (commonMessage.MessageType)
                {
                    case TextMessageType.GetInfo:
                        SendInfo();
                        break;

                    case TextMessageType.Positions:
                        var positionsMessage = JsonService.Deserialize<PositionsMessage>(message);
                        if (positionsMessage?.Positions is not null)
                        {
                            // The work is queued for the main thread rather than run on the thread
                            // that delivered the message.
                            ProcessPositionsOnMainThread(positionsMessage.Positions);
                        }

                        break;
                }
            }
            catch (JsonException)
            {
            }
        }

        protected void Process(byte[] messageBytes)
        {
            if (messageBytes.Length < 2)
                return;

            // The type byte follows a header whose size depends on the low seven bits of the
            // second byte. A value of 126 puts it at index 4, 127 at index 10, and any other value
            // at index 2, so bytes 0x81, 0x7E place it at index 4.
            var messageTypeIndex = (messageBytes[1] & 127) switch
            {
                126 => 4,
                127 => 10,
                _ => 2
            };

            // A message too short to hold the type byte is ignored.
            if (messageTypeIndex >= messageBytes.Length)
                return;

            var messageType = (BinaryMessageType)messageBytes[messageTypeIndex];
            switch (messageType)
            {
                case BinaryMessageType.Blocked:
                    ProcessIsBlockedOnMainThread();
                    break;
            }
        }

        /// <summary>
        /// Entries are copied to a list first because they are read again in the closing pass.
        /// </summary>
        protected void ProcessPositions(IEnumerable<CtPosition> positions)
        {
            var positionsList = positions.ToList();
            foreach (var ctPosition in positionsList)
            {
                // Only types 0 (buy) and 1 (sell) are mirrored, but a skipped entry still keeps a
                // local position with the same label open in the closing pass.
                if (ctPosition.Type > 1)
                    continue;

                var label = ctPosition.Id.ToString();
                // Units are lots times lot size, so 0.5 lots at a lot size of 100000 gives 50000
                // units. Rounding drops the floating-point error of a product such as 0.07 * 100000.
                var units = Math.Round(ctPosition.Lots * ctPosition.LotSize, 6);
                var position = ExistingPositions.Find(label);
                if (position is not null)
                {
                    // The comparison is exact on the rounded value, and a match leaves the
                    // position untouched.
                    if (units != position.VolumeInUnits)
                    {
                        PrintMessage($"Volume for {label} is different. Calling ModifyVolume({units})");
                        position.ModifyVolume(units);
                    }

                    continue;
                }

                // A label already in history is not reopened, so a position closed locally stays
                // closed even while the list still holds it.
                if (ExistingHistory.FindLast(label) is not null)
                {
                    PrintMessage($"Position {label} has been already closed");
                    continue;
                }

                var tradeType = ctPosition.Type == 0 ? TradeType.Buy : TradeType.Sell;
                PrintMessage($"Open new position {label}, symbol: {ctPosition.Symbol}, amount: {units}, type: {tradeType}");
                if (tradeType == TradeType.Buy)
                {
                    Buy(ctPosition.Symbol, units, label);
                }
                else
                {
                    Sell(ctPosition.Symbol, units, label);
                }
            }

            // Any labelled local position whose label matches no incoming Id is closed, so an
            // empty list closes every labelled position; unlabelled ones are left alone.
            foreach (var existingPosition in ExistingPositions)
            {
                if (existingPosition.Label is null)
                    continue;

                if (positionsList.Any(pos => pos.Id.ToString().Equals(existingPosition.Label)))
                    continue;

                existingPosition.Close();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// These wrappers let message callbacks hand work to the robot's main thread.
        /// </summary>
        private void ProcessPositionsOnMainThread(IEnumerable<CtPosition> positions) => BeginInvokeOnMainThread(() => ProcessPositions(positions));
        protected void ProcessIsBlockedOnMainThread() => BeginInvokeOnMainThread(ProcessIsBlocked);
        private void ProcessIsBlocked() => MessageBox.Show("Your access to this cBot has been blocked. \r\nContact the cBot author for more information.");

        #endregion
    }
}
