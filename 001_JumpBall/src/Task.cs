using UnityEngine;
using System.Collections;

/// <summary>
/// Task class that holds information about a task that will be done in the thread. This contains what type of task is being done,
/// as well as the enumerator holding progress on how far the function has come so far and where in the execution we are currently
/// at. This also contains events that allow functions to subscribe to the start or end of this task.
/// </summary>
public class Task
{
    // Task to manage the current State and Task that will be performed
    private TaskManager.TaskState task;

    /// <summary>
    /// Constructor that takes in a function that is just the routine, which would be a Coroutine function that
    /// we would walk through every frame. The autostart parameter is to specify whether or not we will auto start
    /// the Task immediately, or if we will only instantiate and start at a later time.
    /// </summary>
    public Task(IEnumerator c, bool autoStart = true)
    {
        // Subscribes once to the manager's state, so this wrapper's Finished event relays every
        // finish from that state.
        task = TaskManager.CreateTask(c);
        task.Finished += TaskFinished;

        // If we want to start this task
        if (autoStart)
        {
            // With autoStart left true, the task starts before the caller can subscribe to
            // Finished.
            this.Start();
        }
    }

    /// <summary>
    /// Running getter to check to see if this task is currently running on the thread.
    /// </summary>
    public bool Running
    {
        get
        {
            // Reads straight from the manager's state, and nothing is cached here.
            return task.Running;
        }
    }

    /// <summary>
    /// Paused getter to see if this task has been paused during the running of the thread.
    /// </summary>
    public bool Paused
    {
        get
        {
            return task.Paused;
        }
    }

    /// <summary>
    /// Event that handles when this individual task has finished executing, which will be used by the Task Manager to figure
    /// out when to go onto the next task to run.
    /// </summary>
    public event FinishedHandler Finished;

    /// <summary>
    /// Delegate that allows TaskFinished to be registered as a function we can call when we know the task is
    /// finished executing.
    /// </summary>
    public delegate void FinishedHandler(bool manual);

    /// <summary>
    /// Start function that will allow you to specifically start a Task. This should always be called if we
    /// don't auto start this task right when we first instantiate a new Task object.
    /// </summary>
    public void Start()
    {
        task.Start();
    }

    /// <summary>
    /// Stop function that will allow you to stop a Task that is currently running.
    /// </summary>
    public void Stop()
    {
        task.Stop();
    }

    /// <summary>
    /// Pause function that will allow you to pause a Task that is currently running.
    /// </summary>
    public void Pause()
    {
        task.Pause();
    }

    /// <summary>
    /// Unpause function that will allow you to unpause a Task that is currently pausing.
    /// </summary>
    public void Unpause()
    {
        task.Unpause();
    }

    /// <summary>
    /// Event that gets called in the notification that we have finished running this task, with some
    /// checker in place to see if the person who stopped this task was manual (another function) or
    /// whether this task simply ran to completion.
    /// </summary>
    private void TaskFinished(bool manual)
    {
        // Copying to a local keeps a subscriber leaving between the check and the call from
        // causing a null call. With no subscribers the finish is dropped.
        FinishedHandler handler = Finished;
        if (handler != null)
        {
            handler(manual);
        }
    }
}
