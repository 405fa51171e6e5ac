/*
 * Converts objects to and from JSON with a shared encoder that leaves Basic Latin and Cyrillic
 * text readable, and escapes standalone strings under looser rules.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;

namespace CtBridge.Common;

public class JsonService {
	private static readonly JavaScriptEncoder Encoder = JavaScriptEncoder.Create(UnicodeRanges.BasicLatin,
		UnicodeRanges.Cyrillic);

	public static string Serialize<T>(T obj) {
		return JsonSerializer.Serialize(obj, new JsonSerializerOptions { Encoder = Encoder, });
	}

	public static T? Deserialize<T>(string json) {
		return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { Encoder = Encoder, });
	}

	public static JsonEncodedText Escape(string json) {
		// Relaxed escaping leaves characters such as < > & and + unescaped, unlike the Encoder
		// used for Serialize.
		return JsonEncodedText.Encode(json, JavaScriptEncoder.UnsafeRelaxedJsonEscaping);
	}
}
