// Stand-in for the engine's player loop: the one entry through which the start and the tests let time pass.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>The length of one frame, in seconds.</summary>
        public const float FrameTime = 0.02f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<IEnumerator> coroutines = new List<IEnumerator>();
        private static readonly MainThreadContext context = new MainThreadContext();

        /// <summary>
        /// Plays frames until the given time has passed. Each frame starts new behaviours, updates
        /// the active ones, steps the coroutines, runs the work posted to the main thread and rebuilds
        /// the active texts, as the engine does.
        /// </summary>
        public static void Run(float seconds)
        {
            // The small margin keeps float error from adding a frame: 0.6 s is 30 frames.
            int frames = (int)Math.Ceiling(seconds / FrameTime - 0.001f);
            for (int frame = 0; frame < frames; frame++)
            {
                Time.deltaTime = FrameTime;
                List<MonoBehaviour> behaviours = Active<MonoBehaviour>();
                foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
                foreach (MonoBehaviour behaviour in behaviours)
                {
                    Send(behaviour, "Update");
                }
                foreach (IEnumerator routine in coroutines.ToList())
                {
                    if (!Step(routine)) coroutines.Remove(routine);
                }
                while (context.posted.TryDequeue(out var work))
                {
                    work.callback(work.state);
                }
                foreach (TextMeshProUGUI text in Active<TextMeshProUGUI>())
                {
                    text.GenerateTextMesh();
                }
            }
        }

        internal static List<T> Active<T>() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();

        internal static void Awaken(Component component)
        {
            if (component.awake) return;
            component.awake = true;
            Send(component, "Awake");
        }

        /// <summary>
        /// Calls a message method such as Awake or Update, private ones included, if the component's
        /// class has one. Messages come on the main thread, so the engine's context is current there.
        /// </summary>
        internal static void Send(Component component, string message)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, flags, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(component, null);
                    return;
                }
            }
        }

        /// <summary>Resumes a routine unless it waits on an operation still running; false once it has ended.</summary>
        internal static bool Step(IEnumerator routine) => routine.Current is AsyncOperation operation && !operation.isDone || routine.MoveNext();
    }

    /// <summary>The main thread's synchronization context: work posted from any thread runs in the next frame.</summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        internal readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback callback, object state) => posted.Enqueue((callback, state));
    }

    /// <summary>Work running beside the frames; a coroutine that yields it resumes once it is done.</summary>
    public class AsyncOperation
    {
        private readonly System.Threading.Tasks.Task work;

        internal AsyncOperation(System.Threading.Tasks.Task work) => this.work = work;

        public bool isDone => work.IsCompleted;
    }
}
