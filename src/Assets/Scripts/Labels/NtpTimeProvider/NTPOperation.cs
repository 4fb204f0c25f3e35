/*
 * Fetches the current UTC time from an NTP server over UDP, as the work step that
 * ThreadOperationWithRetry runs and repeats on failure. DoWork connects on a separate pool thread,
 * then sends a 48-byte request and receives the reply through asynchronous calls. After each step
 * it waits on ExitLock with a four-second timeout, so a pulse from CancelAndWaitUntilDone can
 * interrupt any wait. The udpClient field is shared between those callbacks and the worker;
 * failures after connecting go through Fail, which closes it. A reply is accepted only when it is
 * 48 bytes long and within a year of the local clock.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Debug = UnityEngine.Debug;

public class NTPOperation : ThreadOperationWithRetry<DateTime> {
	string ntpServer;
	int ntpPort;
	System.Random random;
	UdpClient udpClient;

	public NTPOperation(string ntpServer, int ntpPort, System.Random random, int maxRetries, TimeSpan firstRetryTimeout) : base(maxRetries, firstRetryTimeout) {
		this.ntpServer = ntpServer;
		this.ntpPort = ntpPort;
		this.random = random;
	}

	protected override OperationResult DoWork() {
		UnityEngine.Debug.Log("NTP, ThreadFunc started, threadID:" + System.Threading.Thread.CurrentThread.ManagedThreadId);
		
		byte[] ntpData = new byte[48]; // RFC 2030
	
		ntpData[0] = 0x1B; // LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)
		ntpData[2] = 6;
		
		IPEndPoint endPoint = null;
		// Holding ExitLock while queuing means the connect callback cannot publish its result
		// before this thread is waiting for it.
		lock (ExitLock) {
			if (IsCanceling) {
				return new OperationResult {
					IsSuccess = false
				};
			}

			bool workItemDone = false;

			System.Threading.ThreadPool.QueueUserWorkItem(s => {
				UdpClient tempUdpClient = null;
				try {
					tempUdpClient = UdpUtils.ConnectUDPClient(ntpServer, ntpPort, random, out endPoint);
				} catch(Exception ex) {
					UnityEngine.Debug.Log("NTP, UdpUtils.ConnectUDPClient exception: e" + ex);
				}

				// Publishing the client under ExitLock lets the waiting worker see it; a connect
				// that finishes after cancelation is closed here instead of being stored open.
				lock (ExitLock) {
					workItemDone = true;
					if (IsCanceling && tempUdpClient != null) {
						//отмена - соединение больше не нужно
						tempUdpClient.Close();
						tempUdpClient = null;
					}
					udpClient = tempUdpClient;

					System.Threading.Monitor.PulseAll(ExitLock);
				}
			});

			//ждем поток: либо дождемся его выполнения, либо отмены
			while (!workItemDone && !IsCanceling) {
				// Wait releases ExitLock while blocked and returns false only when four seconds
				// pass without a pulse.
				if (!System.Threading.Monitor.Wait(ExitLock, TimeSpan.FromSeconds(4)))
				{
					UnityEngine.Debug.LogWarning("NTP ConnectUDPClient timed out");
					return Fail();
				}
			}

			if (IsCanceling) {
				CloseUdpClient();
			}

			// A null client here means the connect threw or the operation was canceled.
			if (udpClient == null) {
				return new OperationResult {
					IsSuccess = false
				};
			}
		}
		
		int bytesSent = 0;
		bool sendDone = false;
		// The callback runs on another thread; bytesSent stays 0 if EndSend throws, and the length
		// check below then treats that as failure.
		udpClient.BeginSend(ntpData, ntpData.Length, (ar) => {
			try {
				var client = (UdpClient)ar.AsyncState;
				bytesSent = client.EndSend(ar);
			} catch(Exception e) {
				UnityEngine.Debug.LogWarning("NTP udpClient.EndSend exception: " + e);
			}

			lock (ExitLock) {
				sendDone = true;
				System.Threading.Monitor.PulseAll(ExitLock);
			}
		}, udpClient);

		//ждем поток: либо дождемся его выполнения, либо отмены
		lock (ExitLock) {
			while (!sendDone && !IsCanceling) {
				if (!System.Threading.Monitor.Wait(ExitLock, TimeSpan.FromSeconds(4))) { 
					UnityEngine.Debug.LogWarning("NTP udpClient send timed out");
					return Fail();
				}
			}

			if (IsCanceling) {
				return Fail();
			}
		}

		if (bytesSent != ntpData.Length) {
			UnityEngine.Debug.LogWarning("NTP, udpClient.Send failed, bytesSent is " + bytesSent);
			return Fail();
		}

		byte[] receivedBytes = null;
		var sw = Stopwatch.StartNew();

		bool receiveDone = false;

		Debug.Log("NTP, udpClient.BeginReceive...");
		udpClient.BeginReceive((ar) => {
			try {
				var client = (UdpClient)ar.AsyncState;
				// EndReceive also fills endPoint with the sender's address; receivedBytes stays
				// null on an exception.
				receivedBytes = client.EndReceive(ar, ref endPoint);
			}
			catch(Exception e) {
				UnityEngine.Debug.LogWarning("NTP udpClient.EndReceive exception: " + e);
			}

			lock (ExitLock) {
				receiveDone = true;
				System.Threading.Monitor.PulseAll(ExitLock);
			}
		}, udpClient);

		//ждем поток: либо дождемся его выполнения, либо отмены
		lock (ExitLock) {
			while (!receiveDone && !IsCanceling) {
				if (!System.Threading.Monitor.Wait(ExitLock, TimeSpan.FromSeconds(4))) { 
					UnityEngine.Debug.LogWarning("NTP udpClient.BeginReceive timed out");
					sw.Stop();
					return Fail();
				}
			}

			if (IsCanceling) {
				sw.Stop();
				return Fail();
			}
		}

		sw.Stop();
		UnityEngine.Debug.Log("NTP, udpClient receive duration: " + sw.Elapsed);
		if (receivedBytes == null) {
			return Fail();
		}

		// The socket is no longer needed once a reply is in hand, whether or not the reply passes
		// the checks below.
		CloseUdpClient();
		if (receivedBytes.Length != ntpData.Length) {
			UnityEngine.Debug.LogWarningFormat("NTP, udpClient.Receive received {0} bytes, but expected 48", receivedBytes.Length);
			return new OperationResult {
				IsSuccess = false
			};
		}

		// Get the first timestamp in seconds (in bytes 40-43 of the packet network byte order)
		uint intPart = (uint)receivedBytes[40] << 24 | (uint)receivedBytes[41] << 16 | (uint)receivedBytes[42] << 8 | (uint)receivedBytes[43];
		// Get the second timestamp in seconds (in bytes 44-47 of the packet network byte order)
		uint fractPart = (uint)receivedBytes[44] << 24 | (uint)receivedBytes[45] << 16 | (uint)receivedBytes[46] << 8 | (uint)receivedBytes[47];

		// Convert into fractions
		double fraction = ((double)fractPart) / 0x100000000L;  // 0x100000000L = 2^32
		
		// Compute full date by strating from 1900 and adding seconds and fractions
		var date = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		// The seconds field counts from 1900; a fractPart of 0x80000000 adds 0.5 s.
		date = date.AddSeconds(intPart + fraction);
		
		//фильтр: разница между присланной датой и локальной
		DateTime localDate = DateTime.UtcNow;
		
		// Replies more than 365 days away from the device clock count as failures, so the base
		// class retries them like any other failure.
		if (Math.Abs((date - localDate).TotalDays) > 365) {
			Debug.LogWarningFormat("NTP, dates mismatch, local {0}, remote {1}", localDate, date);
			return new OperationResult {
				IsSuccess = false
			};
		}
		else {
			Debug.LogFormat("NTP.ThreadFunc done, received date: {0} {1:HH:mm:ss:fff}", date.ToShortDateString(), date);
			return new OperationResult {
				IsSuccess = true,
				Result = date
			};
		}
	}

	/// <summary>
	/// Closing before reporting failure means a retried DoWork starts without a client left over.
	/// </summary>
	OperationResult Fail() {
		CloseUdpClient();
		return new OperationResult {
			IsSuccess = false
		};
	}

	/// <summary>
	/// The field is cleared only after a successful Close; if Close throws, the exception is logged
	/// and the field keeps its value.
	/// </summary>
	void CloseUdpClient() {
		if (udpClient == null) {
			return;
		}

		try {
			udpClient.Close();
			udpClient = null;
		} catch(Exception e) {
			Debug.LogWarning("CloseUdpClient: " + e);
		}
	}
}
