// Stand-in for the JSONParse plug-in (a small JSON decoder). This is a stand-in built on
// System.Text.Json: objects decode to Hashtable, arrays to ArrayList, numbers to double, and
// strings, true/false and null as themselves. Invalid JSON gives null.
using System.Collections;
using System.Text.Json;

public static class JSONParse {
	public static object JsonDecode(string json) {
		if (json == null) return null;
		try {
			using (JsonDocument doc = JsonDocument.Parse(json)) {
				return Convert(doc.RootElement);
			}
		} catch (JsonException) {
			return null;
		}
	}

	static object Convert(JsonElement e) {
		switch (e.ValueKind) {
			case JsonValueKind.Object:
				Hashtable ht = new Hashtable();
				foreach (JsonProperty p in e.EnumerateObject()) ht[p.Name] = Convert(p.Value);
				return ht;
			case JsonValueKind.Array:
				ArrayList list = new ArrayList();
				foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item));
				return list;
			case JsonValueKind.Number: return e.GetDouble();
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
		}
	}
}
