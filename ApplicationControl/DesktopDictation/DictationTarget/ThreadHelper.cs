/*
 * Runs caller-supplied actions one at a time on a single dedicated background thread with a chosen
 * apartment state, and blocks each caller until its action finishes. ExecuteMethod hands the
 * action over in _method under _syncExec and signals _execEvent. The worker loop runs the action,
 * stores any exception in _ex and signals _execFinishedEvent, and the caller then rethrows that
 * exception wrapped. A positive timeout makes a stuck action replace the worker thread, and Stop
 * ends the loop for good.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DesktopDictation.DictationTarget
{
	public class ThreadHelper
	{
		private Thread _thread;
		private AutoResetEvent _execEvent;
		private AutoResetEvent _execFinishedEvent;
		private int _execTimeout;
		private volatile bool _stop;

		private Action _method;
		private Exception _ex;

		public int Id
		{
			get
			{
				if (_thread.IsAlive)
				{
					return _thread.ManagedThreadId;
				}
				return 0;
			}
		}

		public event EventHandler ThreadReset;

		public ThreadHelper(string name, ApartmentState apartmentState)
			: this(name, apartmentState, 0)
		{
		}

		readonly object _syncExec = new Object();

		public ThreadHelper(string name, ApartmentState apartmentState, int execTimeout)
		{
			_method = null;
			_ex = null;

			_execEvent = new AutoResetEvent(false);
			_execFinishedEvent = new AutoResetEvent(false);

			_execTimeout = execTimeout;
			_stop = false;

			_thread = new Thread(ExceptionSafeDelegates.CreateThreadStart(new ThreadStart(ExecuteMethodsInThread)));
			_thread.Name = name;
			_thread.IsBackground = true;
			_thread.SetApartmentState(apartmentState);
			_thread.Start();
		}

		public void ExecuteMethod(Action method)
		{
			ExecuteMethod(method, false);
		}

		public T ExecuteMethod<T>(Func<T> func)
		{
			T value = default(T);
			ExecuteMethod(() => { value = func(); }, false);
			return value;
		}

		public void ExecuteMethod(Action method, bool stopAfterExec)
		{
			// A call made from the worker thread itself runs inline, because waiting for its own
			// signal would block forever.
			if (Thread.CurrentThread.ManagedThreadId == _thread.ManagedThreadId)
			{
				method();
				return;
			}

			lock (_syncExec)
			{
				// After Stop the action is skipped silently, so the generic overloads return
				// default(T).
				if (_stop)
				{
					return;
				}

				try
				{
					_method = method;
					_ex = null;
					_execEvent.Set();

					if (_execTimeout > 0)
					{
						if (!_execFinishedEvent.WaitOne(_execTimeout))
						{
							// On timeout a fresh thread with the same name, background flag and
							// apartment state takes over, ThreadReset fires, the old thread is
							// aborted from a task, and the caller gets an exception.
							var oldThread = _thread;
							_thread = new Thread(ExceptionSafeDelegates.CreateThreadStart(new ThreadStart(ExecuteMethodsInThread)));
							_thread.Name = oldThread.Name;
							_thread.IsBackground = oldThread.IsBackground;
							_thread.SetApartmentState(oldThread.GetApartmentState());
							_thread.Start();

							if (ThreadReset != null)
							{
								ThreadReset(this, null);
							}

							var taskFactory = new TaskFactory();
							taskFactory.StartNew(() =>
							{
								oldThread.Abort();
							});

							throw new Exception("ThreadHelper::ExecuteMethod method call timed out");
						}
					}
					else
					{
						_execFinishedEvent.WaitOne();
					}

					if (_ex != null)
					{
						throw new Exception(_ex.Message, _ex);
					}
				}
				finally
				{
					// Runs even on failure or timeout; Stop can take _syncExec again here because
					// Monitor locks are reentrant.
					if (stopAfterExec)
					{
						Stop();
					}
				}
			}
		}

		public void ExecuteMethodAndStop(Action method)
		{
			ExecuteMethod(method, true);
		}

		public T ExecuteMethodAndStop<T>(Func<T> func)
		{
			T value = default(T);
			ExecuteMethod(() => { value = func(); }, true);
			return value;
		}

		public void Stop()
		{
			lock (_syncExec)
			{
				_stop = true;
				_execEvent.Set();

				_execEvent.Close();
				_execFinishedEvent.Close();
			}
		}

		private void ExecuteMethodsInThread()
		{
			while (true)
			{
				if (_stop)
				{
					break;
				}

				_execEvent.WaitOne();

				// The flag is checked again after waking because Stop signals _execEvent to
				// release this wait.
				if (_stop)
				{
					break;
				}

				try
				{
					var method = _method;
					_method = null;
					method?.Invoke();
				}
				catch (ThreadAbortException)
				{
					// rethrow
					throw;
				}
				catch (Exception ex)
				{
					_ex = ex;
				}

				_execFinishedEvent.Set();
			}
		}
	}
}
