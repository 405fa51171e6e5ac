/*
 * Info-tagged message with five nullable string fields, each null until a caller sets it.
 */
namespace CtBridge.Common.Messages;

public class InfoMessage : CtraderMessage {
	public InfoMessage() : base(TextMessageType.Info) { }
	public string? MtAccount { set; get; }
	public string? CtUsername { set; get; }
	public string? CtBroker { set; get; }
	public string? CtAccount { set; get; }
	public string? CtAccountType { set; get; }
}
