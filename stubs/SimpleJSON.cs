// Stand-in for the SimpleJSON reader, handed on to System.Text.Json. A missing key or index reads as null
// with Count 0; a number reads as its text.
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string json) => new JSONNode(JsonDocument.Parse(json).RootElement);
	}

	public class JSONNode
	{
		private readonly JsonElement? element;

		internal JSONNode(JsonElement? element)
		{
			this.element = element;
		}

		public JSONNode this[string key] =>
			new JSONNode(element?.ValueKind == JsonValueKind.Object && element.Value.TryGetProperty(key, out JsonElement value) ? value : null);

		public JSONNode this[int index] =>
			new JSONNode(element?.ValueKind == JsonValueKind.Array && index >= 0 && index < element.Value.GetArrayLength() ? element.Value[index] : null);

		public int Count => element?.ValueKind switch
		{
			JsonValueKind.Array => element.Value.GetArrayLength(),
			JsonValueKind.Object => element.Value.EnumerateObject().Count(),
			_ => 0
		};

		public static implicit operator string(JSONNode node) => node?.element switch
		{
			null => null,
			{ ValueKind: JsonValueKind.Null } => null,
			{ ValueKind: JsonValueKind.String } value => value.GetString(),
			JsonElement value => value.GetRawText()
		};
	}
}
