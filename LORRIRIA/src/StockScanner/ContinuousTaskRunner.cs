/*
 * Runs submitted actions one at a time on a background task; Run records the latest action, and
 * RunNext starts it unless one is already running, then calls itself again when the action
 * finishes.
 */
using System;
using System.Threading.Tasks;

namespace LORRIRIA.StockScanner
{
	/// <summary>
	/// Executes action without interruption
	/// Skips action if new action is submitted 
	/// </summary>
	public class ContinuousTaskRunner
	{
		private readonly object _lockObj = new object();
		private Action _nextAction;
		bool _isRunning = false;

		public void Run(Action action)
		{
			lock (_lockObj)
			{
				// This overwrites any action not yet started, so if several are submitted during a
				// run, only the last one executes.
				_nextAction = action;

				if (_isRunning)
				{
					return;
				}
			}

			RunNext();
		}

		private void RunNext()
		{
			Action action;

			lock (_lockObj)
			{
				if (_isRunning)
				{
					return;
				}

				if (_nextAction == null)
				{
					// Nothing to run
					return;
				}

				action = _nextAction;
				_nextAction = null;
				_isRunning = true;
			}

			Task.Factory.StartNew(() =>
			{
				try
				{
					action();
				}
				finally
				{
					_isRunning = false;
					RunNext();
				}
			});
		}
	}
}
