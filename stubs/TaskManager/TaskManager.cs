// Stand-in for the TaskManager snippet (Unify wiki) that Task.cs wraps: coroutines that can be paused, unpaused and stopped, run on one hidden MonoBehaviour.
using System.Collections;
using UnityEngine;

public class TaskManager : MonoBehaviour
{
    public class TaskState
    {
        public delegate void FinishedHandler(bool manual);
        /// <summary>Raised once the coroutine ends; manual is true when Stop ended it.</summary>
        public event FinishedHandler Finished;

        readonly IEnumerator coroutine;
        bool running, paused, stopped;

        public TaskState(IEnumerator c) { coroutine = c; }

        public bool Running => running;
        public bool Paused => paused;

        public void Pause() { paused = true; }
        public void Unpause() { paused = false; }

        public void Start()
        {
            running = true;
            Runner().StartCoroutine(CallWrapper());
        }

        public void Stop()
        {
            stopped = true;
            running = false;
        }

        IEnumerator CallWrapper()
        {
            yield return null;
            while (running)
            {
                if (paused) yield return null;
                else if (coroutine != null && coroutine.MoveNext()) yield return coroutine.Current;
                else running = false;
            }
            var handler = Finished;
            if (handler != null) handler(stopped);
        }
    }

    static TaskManager runner;

    static TaskManager Runner()
    {
        if (runner == null)
        {
            var go = new GameObject("TaskManager");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<TaskManager>();
        }
        return runner;
    }

    public static TaskState CreateTask(IEnumerator coroutine) => new TaskState(coroutine);
}
