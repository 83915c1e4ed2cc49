/*
 * Stand-in for the platform's main (UI) thread loop. The host's thread that calls Forms.Init owns it;
 * BeginInvokeOnMainThread, timers, the animation ticker and awaits that resume on the main thread all
 * queue their work here, and Run/RunUntil execute it in order on that thread.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Xamarin.Forms.Platform.Headless
{
  public class MainLoop
  {
    readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
    volatile bool quit;

    public MainLoop()
    {
      Thread = Thread.CurrentThread;
      Context = new MainLoopSynchronizationContext(this);
    }

    public Thread Thread { get; }

    public SynchronizationContext Context { get; }

    public bool IsMainThread => Thread.CurrentThread == Thread;

    public void Post(Action action) => queue.Add(action);

    public void Quit()
    {
      quit = true;
      Post(() => { });
    }

    /// <summary>Runs queued work until Quit is called or the token is cancelled.</summary>
    public void Run(CancellationToken token = default(CancellationToken)) => RunUntil(() => false, Timeout.InfiniteTimeSpan, token);

    /// <summary>Runs queued work until the condition holds (checked after each item), the time is up or Quit is called. Returns the condition.</summary>
    public bool RunUntil(Func<bool> condition, TimeSpan timeout, CancellationToken token = default(CancellationToken))
    {
      var previous = SynchronizationContext.Current;
      SynchronizationContext.SetSynchronizationContext(Context);
      var end = timeout == Timeout.InfiniteTimeSpan ? DateTime.MaxValue : DateTime.UtcNow + timeout;
      quit = false;
      try
      {
        while (!quit && !token.IsCancellationRequested && !condition())
        {
          var wait = end == DateTime.MaxValue ? 100 : (int)Math.Min(100, Math.Max(0, (end - DateTime.UtcNow).TotalMilliseconds));
          if (wait == 0 && DateTime.UtcNow >= end)
            break;
          if (queue.TryTake(out var action, wait))
          {
            try
            {
              action();
            }
            catch (Exception ex)
            {
              Console.Error.WriteLine("Unhandled exception on the main thread: " + ex);
            }
          }
        }
        return condition();
      }
      finally
      {
        SynchronizationContext.SetSynchronizationContext(previous);
      }
    }

    class MainLoopSynchronizationContext : SynchronizationContext
    {
      readonly MainLoop loop;

      public MainLoopSynchronizationContext(MainLoop loop) => this.loop = loop;

      public override void Post(SendOrPostCallback d, object state) => loop.Post(() => d(state));

      public override void Send(SendOrPostCallback d, object state)
      {
        if (loop.IsMainThread)
        {
          d(state);
          return;
        }
        using (var done = new ManualResetEventSlim())
        {
          loop.Post(() =>
          {
            try { d(state); }
            finally { done.Set(); }
          });
          done.Wait();
        }
      }

      public override SynchronizationContext CreateCopy() => this;
    }
  }
}
