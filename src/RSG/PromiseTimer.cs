/*
 * Resolves promises once predicates over elapsed time return true, with time driven only by the
 * caller's Update calls. WaitUntil records the current accumulated time in a PredicateWait, and
 * WaitFor and WaitWhile just wrap their conditions as WaitUntil predicates. Each Update advances
 * the clock and evaluates every pending predicate once. A wait is resolved and dropped when its
 * predicate returns true, or rejected and dropped when it throws. Even WaitFor(0) settles only on
 * the next Update.
 */
using System;
using System.Collections.Generic;

namespace RSG
{
	/// <summary>
	/// One pending wait: its condition, the clock value when it was registered, the promise to
	/// settle, and the TimeData passed to the condition on each evaluation.
	/// </summary>
	internal class PredicateWait
	{
		public Func<TimeData, bool> predicate;
		public float timeStarted;
		public IPendingPromise pendingPromise;
		public TimeData timeData;
	}

	public class PromiseTimer : IPromiseTimer
	{
		private List<PredicateWait> waiting = new List<PredicateWait>();

		private float curTime = 0f;

		public IPromise WaitFor(float seconds)
		{
			return WaitUntil((timeData) => { return timeData.elapsedTime >= seconds; });
		}

		public IPromise WaitWhile(Func<TimeData, bool> predicate)
		{
			return WaitUntil((timeData) => { return !predicate(timeData); });
		}

		public IPromise WaitUntil(Func<TimeData, bool> predicate)
		{
			var promise = new Promise();
			var waitData = new PredicateWait();
			waitData.timeStarted = curTime;
			waitData.pendingPromise = promise;
			waitData.timeData = new TimeData();
			waitData.predicate = predicate;
			this.waiting.Add(waitData);

 			return promise;
		}

		public void Update(float deltaTime)
		{
			curTime += deltaTime;
			int i = 0;
			while (i < this.waiting.Count)
			{
				var wait = this.waiting[i];
				var elapsedTime = curTime - wait.timeStarted;
				// deltaTime is the time since this wait was last evaluated. Started at 2.0,
				// updates reaching 2.5 and then 2.6 give an elapsed time of 0.5 then 0.6, and a
				// delta of 0.1 the second time.
				wait.timeData.deltaTime = elapsedTime - wait.timeData.elapsedTime;
				wait.timeData.elapsedTime = elapsedTime;

				bool predRes = false;
				try
				{
					predRes = wait.predicate(wait.timeData);
				}
				catch (Exception e)
				{
					// A throwing predicate rejects its promise with the exception instead of
					// stopping the loop, so the other waits are still evaluated.
					wait.pendingPromise.Reject(e);
					this.waiting.RemoveAt(i);
					continue;
				}

				if (predRes)
				{
					wait.pendingPromise.Resolve();
					// i is not advanced after a removal because RemoveAt shifts the next wait into
					// slot i.
					this.waiting.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}
		
	}

}
