using System;
using System.Runtime.ExceptionServices;
using System.Threading;

/// <summary>
/// Runs ThreadFunction on a worker thread. The caller polls Update each frame; once the work is
/// done, Update calls OnFinished on the caller's thread (once) and returns true. A job can be
/// started again after it finished. An exception thrown by ThreadFunction is rethrown by Update,
/// so it surfaces on the caller's thread.
/// </summary>
public class ThreadedJob
{
    private bool isDone;
    private bool finishedCalled;
    private Exception error;
    private readonly object handle = new object();

    public bool IsDone
    {
        get
        {
            lock (handle)
            {
                return isDone;
            }
        }
        private set
        {
            lock (handle)
            {
                isDone = value;
            }
        }
    }

    public void Start()
    {
        IsDone = false;
        finishedCalled = false;
        error = null;

        Thread thread = new Thread(Run);
        thread.IsBackground = true;
        thread.Start();
    }

    protected virtual void ThreadFunction()
    {
    }

    protected virtual void OnFinished()
    {
    }

    public bool Update()
    {
        if (!IsDone)
        {
            return false;
        }

        if (error != null)
        {
            Exception e = error;
            error = null;
            ExceptionDispatchInfo.Capture(e).Throw();
        }

        if (!finishedCalled)
        {
            finishedCalled = true;
            OnFinished();
        }

        return true;
    }

    private void Run()
    {
        try
        {
            ThreadFunction();
        }
        catch (Exception e)
        {
            error = e;
        }

        IsDone = true;
    }
}
