using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Pegasus.Common.Utilities
{
    /// <summary>
    /// A measurement blob is a dictionary of named entries, stored as JSON bytes. Text entries come
    /// back as strings; any other entry comes back as its JSON text.
    /// </summary>
    public static class BlobExtensions
    {
        public static byte[] SerializeToBytes(this Dictionary<string, object> data)
        {
            return JsonSerializer.SerializeToUtf8Bytes(data);
        }

        public static Dictionary<string, object> DeserializeDictionaryFromBytes(this byte[] bytes)
        {
            return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(bytes).ToDictionary(
                entry => entry.Key,
                entry => entry.Value.ValueKind == JsonValueKind.String ? entry.Value.GetString() : (object)entry.Value.GetRawText());
        }
    }
}
