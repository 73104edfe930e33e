/*
 * Base class whose Tag string derived payloads fill during serialization.
 */
namespace WelviRex.Xchg
{
    public class DataTag
    {
        public string Tag;
    }
}
