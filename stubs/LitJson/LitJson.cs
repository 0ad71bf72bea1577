// Stand-in for the LitJson library that Stomt ships (namespace LitJsonStomt): src/ holds a part of it that names these
// two types in its delegates, and nothing calls them.
namespace LitJsonStomt
{
    public interface IJsonWrapper { }

    public class JsonWriter { }
}
