/*
 * Sends the RPC services' messages in UnityWebRequest coroutines on the runner MonoBehaviour, and
 * collects end-of-frame flush requests so each registered flush runs once per frame. Send reports
 * an answer through its received or failed callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.torvinex.network.proto;
using raksha;
using UnityEngine;
using UnityEngine.Networking;

namespace com.torvinex.rpc
{
	/// <summary>
	/// The way to the server: an HTTP POST of a ClientServerMessage to http://host:port/service,
	/// answered with one. A transport failure drops the connection until the next login.
	/// </summary>
	public class Connection
	{
		public const int StatusOk = 200;

		private readonly MonoBehaviour runner;
		private readonly List<Action> endOfFrameFlushes = new List<Action>();

		public Connection(MonoBehaviour runner, string host, int port)
		{
			this.runner = runner;
			Host = host;
			Port = port;
		}

		public string Host { get; private set; }
		public int Port { get; private set; }
		public string Clide { get; set; }
		public string Cinta { get; set; }
		public bool IsConnected { get; set; }
		public bool IsAuthenticated { get; set; }
		public int TimeoutSeconds { get; set; } = 10;

		public ClientServerMessageHeader CreateHeader(string service)
		{
			return new ClientServerMessageHeader { service = service, clide = Clide ?? "", cinta = Cinta ?? "" };
		}

		/// <summary>Runs flush at the end of this frame, once however often it is asked for.</summary>
		public void FlushAtEndOfFrame(Action flush)
		{
			// Delegates compare by target and method, so repeated requests from the same service's
			// Flush in one frame add it only once.
			if (endOfFrameFlushes.Contains(flush))
			{
				return;
			}
			endOfFrameFlushes.Add(flush);
			// Only the first request of a frame starts the coroutine; later ones join the list it
			// drains.
			if (endOfFrameFlushes.Count == 1 && runner != null)
			{
				runner.StartCoroutine(FlushAtEndOfFrame());
			}
		}

		private IEnumerator FlushAtEndOfFrame()
		{
			yield return new WaitForEndOfFrame();
			// Copied and cleared before the loop, so a flush that asks for another flush starts a
			// fresh list and coroutine instead of changing the list being looped over.
			Action[] flushes = endOfFrameFlushes.ToArray();
			endOfFrameFlushes.Clear();
			foreach (Action flush in flushes)
			{
				flush();
			}
		}

		public void Send(ClientServerMessageHeader header, byte[] payload, Action<byte[]> received, Action<RpcError> failed)
		{
			runner.StartCoroutine(SendTask(new ClientServerMessage { header = header, payload = payload }, received, failed));
		}

		private IEnumerator SendTask(ClientServerMessage message, Action<byte[]> received, Action<RpcError> failed)
		{
			var request = new UnityWebRequest("http://" + Host + ":" + Port + "/" + message.header.service, "POST")
			{
				uploadHandler = new UploadHandlerRaw(message.ToBytes()),
				downloadHandler = new DownloadHandlerBuffer(),
				timeout = TimeoutSeconds
			};
			yield return request.SendWebRequest();
			if (request.isNetworkError || request.isHttpError)
			{
				// Only transport or HTTP failures clear IsConnected; a refusal in the answer's
				// header leaves it set.
				IsConnected = false;
				failed(new RpcError { code = RpcError.ConnectionFailed, message = request.error });
			}
			else
			{
				ClientServerMessage answer = ProtoInput.FromBytes<ClientServerMessage>(request.downloadHandler.data);
				// Checked apart from HTTP: 200 passes the payload on, and any other status becomes
				// the RpcError code, so 503 gives code 503.
				if (answer.header.status != StatusOk)
				{
					failed(new RpcError { code = answer.header.status, message = "refused by " + message.header.service });
				}
				else
				{
					received(answer.payload);
				}
			}
			request.Dispose();
		}
	}
}
