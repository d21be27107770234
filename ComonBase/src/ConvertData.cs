using Newtonsoft.Json.Linq;

namespace ComonBase
{
    /// <summary>
    /// Reads JSON values as text for the converters: a missing or null token gives "".
    /// </summary>
    public static class ConvertData
    {
        public static string ConvertToString(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
            {
                return "";
            }
            return token.ToString();
        }

        /// <summary>
        /// The value of the named property of token, or "" when token or the property is absent.
        /// </summary>
        public static string ConvertToString(JToken token, string name)
        {
            if (token == null || token.Type != JTokenType.Object)
            {
                return "";
            }
            return ConvertToString(token[name]);
        }

        /// <summary>
        /// A JSON boolean as "true" or "false", in lower case as JSON writes it; other values as
        /// ConvertToString gives them.
        /// </summary>
        public static string ConvertToStringBool(JToken token)
        {
            return ConvertToString(token).ToLowerInvariant();
        }
    }
}
