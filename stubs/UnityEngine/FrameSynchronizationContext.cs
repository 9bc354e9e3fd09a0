// Stand-in for the engine's main-thread loop, which is no engine API of its own: an await on
// the thread that runs the frames posts its continuation here, and RunFrame runs it in the next
// frame, before Update, as the engine does.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class FrameSynchronizationContext : SynchronizationContext
    {
        private readonly Queue<(SendOrPostCallback callback, object state)> posted = new();

        public bool hasPendingWork => posted.Count > 0;

        public override void Post(SendOrPostCallback callback, object state)
        {
            posted.Enqueue((callback, state));
        }

        /// <summary>
        /// Runs action with this context current, as the engine runs a script's messages: an
        /// exception is logged, and the frames go on.
        /// </summary>
        public void Run(Action action)
        {
            SynchronizationContext previous = Current;
            SetSynchronizationContext(this);
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// Runs the work posted before this frame, then update; work posted meanwhile waits for
        /// the next frame.
        /// </summary>
        public void RunFrame(Action update)
        {
            Run(() =>
            {
                for (int count = posted.Count; count > 0; count--)
                {
                    var work = posted.Dequeue();
                    work.callback(work.state);
                }
                update();
            });
        }
    }
}
