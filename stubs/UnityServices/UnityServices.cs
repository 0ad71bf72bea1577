// Stand-in for Unity Gaming Services core (Unity.Services.Core): initialisation completes at once, locally; nothing
// here signs in or reaches a server.
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static Task InitializeAsync() => Task.CompletedTask;
    }
}
