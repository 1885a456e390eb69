using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs queued steps (coroutines) one at a time, in order, on a coroutine runner. QueueAppend adds
/// a step at the end of the queue. InsertAppend adds it ahead of the queued steps, after the steps
/// inserted since the current step started, so inserted steps run next in the order they were
/// inserted. While paused, the current step runs on but no new one starts.
/// </summary>
public class SequenceRunner
{
    private readonly List<Func<IEnumerator>> steps = new List<Func<IEnumerator>>();
    private int insertIndex;
    private bool paused;
    private bool running;
    private IPangolinCoroutineRunner runner;

    public void Activate(IPangolinCoroutineRunner coroutineRunner)
    {
        runner = coroutineRunner;
        runner.StartProfiledCoroutine("SequenceRunner", Run());
    }

    public void Pause(bool pause = true)
    {
        paused = pause;
    }

    public bool HasAnythingToDo()
    {
        return running || steps.Count > 0;
    }

    public void QueueAppend<T>(Func<T, IEnumerator> step, T arg)
    {
        Queue(() => step(arg));
    }

    public void QueueAppend<T1, T2>(Func<T1, T2, IEnumerator> step, T1 arg1, T2 arg2)
    {
        Queue(() => step(arg1, arg2));
    }

    public void QueueAppend<T1, T2, T3>(Func<T1, T2, T3, IEnumerator> step, T1 arg1, T2 arg2, T3 arg3)
    {
        Queue(() => step(arg1, arg2, arg3));
    }

    public void InsertAppend<T1, T2, T3>(Func<T1, T2, T3, IEnumerator> step, T1 arg1, T2 arg2, T3 arg3)
    {
        Insert(() => step(arg1, arg2, arg3));
    }

    public void InsertAppend<T1, T2, T3, T4>(Func<T1, T2, T3, T4, IEnumerator> step, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
    {
        Insert(() => step(arg1, arg2, arg3, arg4));
    }

    private void Queue(Func<IEnumerator> step)
    {
        steps.Add(step);
    }

    private void Insert(Func<IEnumerator> step)
    {
        steps.Insert(insertIndex, step);
        insertIndex++;
    }

    /// <summary>
    /// Each step runs as a coroutine of its own, so a step that throws ends only itself.
    /// </summary>
    private IEnumerator Run()
    {
        while (true)
        {
            if (paused || steps.Count == 0)
            {
                yield return null;
                continue;
            }

            var step = steps[0];
            steps.RemoveAt(0);
            insertIndex = 0;
            running = true;
            yield return runner.StartProfiledCoroutine("SequenceRunner step", step());
            running = false;
        }
    }
}
