/*
 * Runs a subclass's DoWork on a thread-pool thread, retrying failed attempts with exponentially
 * growing delays until success, an exception, the retry limit, or cancelation. All waiting and
 * signaling goes through exitLock. Retry delays wait on it, so a pulse from CancelAndWaitUntilDone
 * cuts them short, and the final block sets isDone and pulses it to release the canceler. Start
 * may be called once, and Result is meaningful after IsDone turns true.
 */
using System;

public abstract class ThreadOperationWithRetry<T> {
	#region state
	private int maxRetries;
	private TimeSpan firstRetryTimeout;

	private bool isStarted;
	private volatile bool isCanceling;
	private volatile bool isDone;
	private volatile bool didRetry;

	private object exitLock = new object();

	public bool IsDone => isDone;
	public bool DidRetry => didRetry;

	public OperationResult Result { get; private set; }

	protected bool IsCanceling => isCanceling;
	
	protected object ExitLock => exitLock;
	#endregion

	#region virtual
	protected abstract OperationResult DoWork();
	#endregion

	public ThreadOperationWithRetry(int maxRetries, TimeSpan firstRetryTimeout) {
		this.maxRetries = maxRetries;
		this.firstRetryTimeout = firstRetryTimeout;
	}
	
	/// <summary>
	/// A second call throws, so each instance runs at most one worker.
	/// </summary>
	public void Start() {
		if (isStarted) {
			throw new Exception();
		}

		isStarted = true;
		System.Threading.ThreadPool.QueueUserWorkItem(s => {
			int retryIndex = 0;
			while (true) {
				var sw_thread = System.Diagnostics.Stopwatch.StartNew();
				OperationResult result;
				try {
					// An exception from DoWork ends the operation at once, without retrying.
					result = DoWork();
				} catch(Exception e) {
					UnityEngine.Debug.Log("ThreadOperationWithRetry exception in func: " + e);
					Result = new OperationResult {
						IsSuccess = false
					};
					break;
				}
				sw_thread.Stop();
				UnityEngine.Debug.Log("ThreadOperationWithRetry, thread func duration: " + sw_thread.Elapsed);

				if (result.IsSuccess) {
					Result = result;
					break;
				}

				// maxRetries counts retries, so a value of 2 allows up to three DoWork calls.
				if (retryIndex >= maxRetries) {
					UnityEngine.Debug.Log("ThreadOperationWithRetry, max retries reached");
					Result = result;
					break;
				}
				else {
					didRetry = true;
					//delay
					TimeSpan retryDelay = GetExponentialDelay(firstRetryTimeout, retryIndex);
					retryIndex++;
					UnityEngine.Debug.LogFormat("ThreadOperationWithRetry, retry #{0}, delay {1}", retryIndex, retryDelay);

					lock (exitLock) {
						if (isCanceling) {
							break;
						}

						System.Threading.Monitor.Wait(exitLock, retryDelay);

						if (isCanceling) {
							break;
						}
					}
				}
			}

			// A cancel requested before this point overrides any result, even a success, so a
			// caller woken by CancelAndWaitUntilDone sees failure.
			lock (exitLock) {
				if (isCanceling) {
					Result = new OperationResult {
						IsSuccess = false
					};
				}

				isDone = true;
				System.Threading.Monitor.PulseAll(exitLock);
			}
		});
	}

	/// <summary>
	/// Blocks until the worker reaches its final block; if Start was never called it never returns,
	/// since only the worker sets isDone.
	/// </summary>
	public void CancelAndWaitUntilDone() {
		lock (exitLock) {
			isCanceling = true;
			System.Threading.Monitor.PulseAll(exitLock);//если ожидание текущего подключения - отмена
			while (!isDone) {//может уже пришел результат? тогда выходим на обработку.
				System.Threading.Monitor.Wait(exitLock);
			}
		}
	}

	/// <summary>
	/// Doubles the delay on each retry: with a 1 s first delay, retries wait 1 s, 2 s, then 4 s.
	/// </summary>
	TimeSpan GetExponentialDelay(TimeSpan firstRetryDelay, int retryCount) {
		var poolerSleep = TimeSpan.FromTicks((long)(firstRetryDelay.Ticks * Math.Pow(2, retryCount)));
		return poolerSleep;
	}

	public struct OperationResult {
		public bool IsSuccess { get; set; }
		public T Result { get; set; }
	}
}
