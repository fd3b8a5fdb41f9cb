// Stand-in for NServiceKit.Text (not served by any registry here): its TypeSerializer writes and reads
// the JSV text format, so each call hands on to ServiceStack.Text's TypeSerializer, which does the same.
namespace NServiceKit.Text
{
    public static class TypeSerializer
    {
        public static string SerializeToString<T>(T value) => ServiceStack.Text.TypeSerializer.SerializeToString(value);

        public static T DeserializeFromString<T>(string value) => ServiceStack.Text.TypeSerializer.DeserializeFromString<T>(value);
    }
}
