using System.Text.Json;

namespace MelneRia
{
    public static class ObjectsUtils
    {
        /// <summary>
        /// Copies through a JSON round trip, so nested collections are copied too and share
        /// nothing with the source. Only public data the serializer sees is copied.
        /// </summary>
        public static T DeepCopy<T>(T source)
        {
            if (source == null)
                return default(T);
            return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(source));
        }
    }
}
