// Stand-in for macOS: the main thread's run loop (NSRunLoop) that Xamarin.Forms.Platform.MacOS dispatches to.
// One thread is the main thread; it has a SynchronizationContext, so async continuations, BeginInvokeOnMainThread
// and timers run on it. The program's thread becomes it (NSApplication.Init); tests get a background one.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs.MacOS
{
	public static class MainLoop
	{
		static readonly object gate = new object();
		static readonly Queue<Action> queue = new Queue<Action>();
		static readonly HashSet<Timer> timers = new HashSet<Timer>();
		static DateTime lastActivity = DateTime.UtcNow;

		public static Thread Thread { get; private set; }
		public static bool IsMainThread => Thread.CurrentThread == Thread;
		public static SynchronizationContext Context { get; } = new MainLoopContext();

		/// <summary>Makes the calling thread the main thread (the program's start, through NSApplication.Init).</summary>
		public static void ClaimCurrentThread()
		{
			lock (gate)
			{
				if (Thread != null && Thread != Thread.CurrentThread)
					throw new InvalidOperationException("The main thread is already " + Thread.Name);
				Thread = Thread.CurrentThread;
			}
			SynchronizationContext.SetSynchronizationContext(Context);
			Host.InstallWriter();
		}

		/// <summary>Starts a background main thread when none exists yet (tests).</summary>
		public static void EnsureStarted()
		{
			lock (gate)
			{
				if (Thread != null)
					return;
				Thread = new Thread(() =>
				{
					SynchronizationContext.SetSynchronizationContext(Context);
					PumpUntil(() => false, null);
				}) { IsBackground = true, Name = "main" };
				Thread.Start();
			}
			Host.InstallWriter();
		}

		public static void Post(Action action)
		{
			if (Thread == null)
				EnsureStarted();
			lock (gate)
			{
				queue.Enqueue(action);
				Monitor.PulseAll(gate);
			}
		}

		/// <summary>Runs the callback on the main thread after the interval, again while it returns true.</summary>
		public static void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => Post(() =>
			{
				bool again = false;
				try { again = callback(); }
				finally
				{
					if (again) timer.Change(interval, Timeout.InfiniteTimeSpan);
					else lock (timers) { timers.Remove(timer); timer.Dispose(); }
				}
			}));
			lock (timers) timers.Add(timer);
			timer.Change(interval, Timeout.InfiniteTimeSpan);
		}

		/// <summary>Runs queued work on the main thread until done() or the timeout; true when done() held.</summary>
		internal static bool PumpUntil(Func<bool> done, TimeSpan? timeout)
		{
			var deadline = Deadline(timeout);
			while (true)
			{
				if (done())
					return true;
				Action next;
				lock (gate)
				{
					var left = deadline - DateTime.UtcNow;
					if (left <= TimeSpan.Zero)
						return false;
					if (queue.Count == 0)
					{
						Monitor.Wait(gate, left < TimeSpan.FromMilliseconds(20) ? left : TimeSpan.FromMilliseconds(20));
						continue;
					}
					next = queue.Dequeue();
					lastActivity = DateTime.UtcNow;
				}
				try { next(); }
				catch (Exception e) { Host.ReportException(e); }
			}
		}

		static DateTime Deadline(TimeSpan? timeout) => timeout == null || timeout == Timeout.InfiniteTimeSpan ? DateTime.MaxValue : DateTime.UtcNow + timeout.Value;

		internal static bool QueueEmpty { get { lock (gate) return queue.Count == 0; } }

		/// <summary>Counts as activity (a command just ended), so WaitIdle waits the quiet time from now.</summary>
		internal static void Touch() { lock (gate) lastActivity = DateTime.UtcNow; }

		static bool Idle(TimeSpan quiet)
		{
			lock (gate) return queue.Count == 0 && DateTime.UtcNow - lastActivity >= quiet;
		}

		/// <summary>Lets the loop run until it has been idle for `quiet` (default 100 ms), at most `max` (default 2 s).</summary>
		public static void WaitIdle(TimeSpan? quiet = null, TimeSpan? max = null)
		{
			var q = quiet ?? TimeSpan.FromMilliseconds(100);
			var m = max ?? TimeSpan.FromSeconds(2);
			if (IsMainThread)
			{
				PumpUntil(() => Idle(q), m);
				return;
			}
			var deadline = DateTime.UtcNow + m;
			while (!Idle(q) && DateTime.UtcNow < deadline)
				Thread.Sleep(10);
		}

		/// <summary>Runs f on the main thread and returns its result (from any thread).</summary>
		public static T Invoke<T>(Func<T> f)
		{
			if (IsMainThread)
				return f();
			var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			Post(() =>
			{
				try { tcs.SetResult(f()); }
				catch (Exception e) { tcs.SetException(e); }
			});
			return tcs.Task.GetAwaiter().GetResult();
		}

		/// <summary>Starts f on the main thread and lets the loop run until its task ends (rethrows its exception).</summary>
		public static T Run<T>(Func<Task<T>> f, TimeSpan? timeout = null)
		{
			var limit = timeout ?? TimeSpan.FromMinutes(5);
			var task = Invoke(f);
			bool done = IsMainThread ? PumpUntil(() => task.IsCompleted, limit) : ((IAsyncResult)task).AsyncWaitHandle.WaitOne(limit);
			if (!done)
				throw new TimeoutException("The main-thread task did not end within " + limit);
			return task.GetAwaiter().GetResult();
		}

		public static void Run(Func<Task> f, TimeSpan? timeout = null) => Run(async () => { await f(); return 0; }, timeout);

		public static void Run(Action action) => Invoke(() => { action(); return 0; });

		/// <summary>Lets the loop run until the condition (checked on the main thread) holds; false on timeout.</summary>
		public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
		{
			if (IsMainThread)
				return PumpUntil(condition, timeout);
			var deadline = Deadline(timeout);
			while (true)
			{
				if (Invoke(condition))
					return true;
				if (DateTime.UtcNow >= deadline)
					return false;
				Thread.Sleep(20);
			}
		}

		public static void RunFor(TimeSpan duration)
		{
			if (IsMainThread)
				PumpUntil(() => false, duration);
			else
				Thread.Sleep(duration);
		}

		sealed class MainLoopContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
			public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });
			public override SynchronizationContext CreateCopy() => this;
		}
	}
}
