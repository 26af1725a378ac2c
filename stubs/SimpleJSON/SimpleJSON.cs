// Stand-in for the SimpleJSON library (stubs/SimpleJSON): JSON.Parse and lenient JSONNode reads, parsing and writing handed on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON))
            {
                return new JSONNode(null);
            }
            using (var reader = new JsonTextReader(new StringReader(aJSON)) { DateParseHandling = DateParseHandling.None })
            {
                return new JSONNode(JToken.Load(reader));
            }
        }
    }

    /// <summary>A value of a parsed document; a missing key or a JSON null reads as "" and equals null.</summary>
    public class JSONNode
    {
        private readonly JToken token;

        internal JSONNode(JToken token)
        {
            this.token = token;
        }

        private bool IsMissing => token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined;

        public JSONNode this[string aKey]
        {
            get
            {
                JToken child = null;
                (token as JObject)?.TryGetValue(aKey, out child);
                return new JSONNode(child);
            }
        }

        public string Value
        {
            get
            {
                if (IsMissing)
                {
                    return "";
                }
                switch (token.Type)
                {
                    case JTokenType.String:
                        return (string)token;
                    case JTokenType.Boolean:
                        return ((bool)token).ToString();
                    case JTokenType.Float:
                        return ((double)token).ToString("R", CultureInfo.InvariantCulture);
                    case JTokenType.Object:
                    case JTokenType.Array:
                        return token.ToString(Formatting.None);
                    default:
                        return Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
                }
            }
        }

        public ValueEnumerator Values => new ValueEnumerator(token);

        public override string ToString() => IsMissing ? "null" : token.ToString(Formatting.None);

        public static implicit operator string(JSONNode d) => d?.Value;

        public static implicit operator float(JSONNode d) => d == null ? 0f : float.TryParse(d.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0f;

        public static bool operator ==(JSONNode a, string b) => b == null ? ReferenceEquals(a, null) || a.IsMissing : !ReferenceEquals(a, null) && a.Value == b;

        public static bool operator !=(JSONNode a, string b) => !(a == b);

        /// <summary>
        /// Two nodes compare by their deep JSON content here, while SimpleJSON's Equals compares
        /// references.
        /// </summary>
        public override bool Equals(object obj) => obj is JSONNode n ? JToken.DeepEquals(token, n.token) : obj is string s ? this == s : obj == null && IsMissing;

        public override int GetHashCode() => Value.GetHashCode();

        /// <summary>Walks the items of an array or the values of an object; nothing for anything else.</summary>
        public struct ValueEnumerator
        {
            private readonly IEnumerator<JToken> items;

            internal ValueEnumerator(JToken token)
            {
                items = token is JObject obj ? Properties(obj) : token is JArray array ? array.Children().GetEnumerator() : null;
                Current = null;
            }

            private static IEnumerator<JToken> Properties(JObject obj)
            {
                foreach (var property in obj.Properties())
                {
                    yield return property.Value;
                }
            }

            public JSONNode Current { get; private set; }

            public bool MoveNext()
            {
                if (items == null || !items.MoveNext())
                {
                    return false;
                }
                Current = new JSONNode(items.Current);
                return true;
            }

            public ValueEnumerator GetEnumerator() => this;
        }
    }
}
