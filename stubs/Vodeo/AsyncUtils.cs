// Stand-in for the maker's helper library (Vodeo), which can't be had: waiting in async code.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Vodeo
{
    public static class AsyncUtils
    {
        /// <summary>
        /// Resumes on the next frame: the await posts to the engine loop's synchronization
        /// context, which runs it when the next frame starts.
        /// </summary>
        public static YieldAwaitable WaitOneFrame()
        {
            return Task.Yield();
        }
    }
}
