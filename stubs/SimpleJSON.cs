// Stand-in for SimpleJSON: the members the game calls, with the parsing handed on to System.Text.Json.
// A missing key or index gives null.
using System.Globalization;
using System.Text.Json;
using UnityEngine;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string json) => string.IsNullOrEmpty(json) ? null : JSONNode.From(JsonDocument.Parse(json).RootElement);
    }

    public class JSONNode
    {
        protected readonly JsonElement element;

        internal JSONNode(JsonElement element)
        {
            this.element = element;
        }

        internal static JSONNode From(JsonElement element) => element.ValueKind == JsonValueKind.Array ? new JSONArray(element) : new JSONNode(element);

        public JSONNode this[string key] => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out JsonElement value) ? From(value) : null;

        public JSONNode this[int index] => index >= 0 && index < Count ? From(element[index]) : null;

        public int Count => element.ValueKind == JsonValueKind.Array ? element.GetArrayLength() : 0;

        public JSONArray AsArray => this as JSONArray;

        /// <summary>
        /// AsInt truncates through a float here, so 16777217 reads as 16777216, whereas SimpleJSON
        /// converts without a float.
        /// </summary>
        public int AsInt => (int)AsFloat;

        private float AsFloat => float.TryParse(this, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : 0;

        public Vector2 ToVector2() => new Vector2(this[0].AsFloat, this[1].AsFloat);

        public static implicit operator string(JSONNode node) => node is null ? null : node.element.ValueKind == JsonValueKind.String ? node.element.GetString() : node.element.GetRawText();
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JsonElement element) : base(element)
        {
        }
    }
}
