// Stand-in for the game's server: HTTP on 127.0.0.1, one POST per ClientServerMessage to
// /<service> (userservice, gameservice, cmsservice), answered with a ClientServerMessage whose
// payload is the BatchResponse. All state is in memory and lives as long as the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using com.torvinex.network.proto;
using com.torvinex.pangolin.model;
using com.torvinex.rpc;
using raksha;

namespace GameServer
{
	/// <summary>
	/// The server: start it with Start (in-process, as tests do) or through Program (the console).
	/// The public members below are the surface for tests; every one is safe to call while the
	/// server answers calls.
	/// </summary>
	public partial class GameServerHost : IDisposable
	{
		/// <summary>A call answered with an RpcError instead of a body.</summary>
		private class RpcFault : Exception
		{
			public readonly int Code;

			public RpcFault(int code, string message) : base(message)
			{
				Code = code;
			}
		}

		private delegate ProtoItem CallHandler(Account account, Request request);

		private readonly object sync = new object();
		private readonly HttpListener listener = new HttpListener();
		private Thread loop;

		private GameServerHost(int port)
		{
			Port = port;
			LoadConfigs();
		}

		/// <summary>Starts a server on http://127.0.0.1:port/ and returns once it listens.</summary>
		public static GameServerHost Start(int port)
		{
			var host = new GameServerHost(port);
			host.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			host.listener.Start();
			host.loop = new Thread(host.Serve) { IsBackground = true, Name = "GameServer" };
			host.loop.Start();
			host.Log("listening on http://127.0.0.1:" + port + "/");
			return host;
		}

		public int Port { get; private set; }

		/// <summary>Whether each call is written to the console (one line per call).</summary>
		public bool LogCalls { get; set; } = true;

		public void Stop()
		{
			lock (listener)
			{
				if (!listener.IsListening)
				{
					return;
				}
				listener.Stop();
				listener.Close();
			}
			loop.Join(2000);
			Log("stopped");
		}

		public void Dispose()
		{
			Stop();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception) // HttpListenerException or ObjectDisposedException once stopped
				{
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					Log("cannot answer " + context.Request.Url + ": " + e.Message);
					TryClose(context.Response, 500, new byte[0]);
				}
			}
		}

		private void Answer(HttpListenerContext context)
		{
			byte[] body;
			using (var buffer = new MemoryStream())
			{
				context.Request.InputStream.CopyTo(buffer);
				body = buffer.ToArray();
			}
			string service = context.Request.Url.AbsolutePath.Trim('/');
			var message = ProtoInput.FromBytes<ClientServerMessage>(body);
			ClientServerMessageHeader header = message.header ?? new ClientServerMessageHeader();
			int httpStatus;
			byte[] payload;
			lock (sync)
			{
				payload = AnswerBatch(service, header, message.payload, out httpStatus);
			}
			if (httpStatus != 200)
			{
				TryClose(context.Response, httpStatus, new byte[0]);
				return;
			}
			var answer = new ClientServerMessage
			{
				header = new ClientServerMessageHeader { service = service, clide = header.clide, cinta = header.cinta, status = 200 },
				payload = payload
			};
			TryClose(context.Response, 200, answer.ToBytes());
		}

		private static void TryClose(HttpListenerResponse response, int status, byte[] body)
		{
			try
			{
				response.StatusCode = status;
				response.ContentType = "application/octet-stream";
				response.ContentLength64 = body.Length;
				response.OutputStream.Write(body, 0, body.Length);
				response.Close();
			}
			catch (Exception)
			{
				// The client went away.
			}
		}

		/// <summary>
		/// The BatchResponse bytes for a batch; httpStatus 404 for an unknown service, 401 for a
		/// game or CMS call from a clide the server does not know (the client then logs in again).
		/// </summary>
		private byte[] AnswerBatch(string service, ClientServerMessageHeader header, byte[] payload, out int httpStatus)
		{
			Func<int, CallHandler> handlerFor;
			ProtoItem responseHeader, batchHeader;
			Account account = null;
			switch (service)
			{
				case "userservice":
					handlerFor = UserCall;
					responseHeader = new ProtoItem();
					batchHeader = new ProtoItem();
					break;
				case "gameservice":
					handlerFor = GameCall;
					responseHeader = new com.torvinex.pangolin.commands.ResponseHeader();
					batchHeader = new com.torvinex.pangolin.commands.BatchResponseHeader();
					break;
				case "cmsservice":
					handlerFor = CmsCall;
					responseHeader = new com.torvinex.cms.ResponseHeader();
					batchHeader = new com.torvinex.cms.BatchResponseHeader();
					break;
				default:
					Log(service + ": no such service");
					httpStatus = 404;
					return null;
			}
			if (service != "userservice" && !accounts.TryGetValue(header.clide ?? "", out account))
			{
				Log(service + " " + header.clide + ": unknown clide, refused (401)");
				httpStatus = 401;
				return null;
			}
			httpStatus = 200;
			var batch = ProtoInput.FromBytes<BatchRequest>(payload);
			var responses = new List<Response>();
			foreach (Request request in batch.requests)
			{
				var response = new Response { id = request.id, header = responseHeader.ToBytes() };
				string outcome;
				try
				{
					CallHandler handler = handlerFor(request.rpcType);
					if (handler == null)
					{
						throw new RpcFault(404, "unknown rpcType " + request.rpcType + " for " + service);
					}
					ProtoItem answer = handler(account, request);
					response.body = answer.ToBytes();
					outcome = answer.GetType().Name;
				}
				catch (RpcFault fault)
				{
					response.error = new RpcError { code = fault.Code, message = fault.Message };
					outcome = response.error.ToString();
				}
				catch (Exception e)
				{
					response.error = new RpcError { code = 500, message = e.GetType().Name + ": " + e.Message };
					outcome = response.error.ToString();
				}
				responses.Add(response);
				Log(service + " " + (account != null ? account.Clide : "-") + " " + CallName(service, request.rpcType) + " -> " + outcome + lastNote);
				lastNote = "";
			}
			return new BatchResponse { id = batch.id, header = batchHeader.ToBytes(), responses = responses.ToArray() }.ToBytes();
		}

		/// <summary>Extra words for the log line of the call being answered.</summary>
		private string lastNote = "";

		private void Note(string text)
		{
			lastNote = " (" + text + ")";
		}

		private static string CallName(string service, int rpcType)
		{
			switch (service)
			{
				case "userservice":
					return ((com.torvinex.rpc.userservice.ReqRepType)rpcType).ToString();
				case "gameservice":
					return ((com.torvinex.pangolin.commands.RpcType)rpcType).ToString();
				default:
					return rpcType == com.torvinex.cms.GetConfigCommand.RpcType ? "GetConfig" : rpcType.ToString();
			}
		}

		private static T Body<T>(Request request) where T : ProtoItem
		{
			try
			{
				return ProtoInput.FromBytes<T>(request.body);
			}
			catch (Exception e)
			{
				throw new RpcFault(400, "cannot read a " + typeof(T).Name + ": " + e.Message);
			}
		}

		private void Log(string line)
		{
			if (LogCalls)
			{
				Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " [GameServer] " + line);
			}
		}

		// ---- The surface for tests ----

		/// <summary>The account of a clide; null when there is none.</summary>
		public Account GetAccount(string clide)
		{
			lock (sync)
			{
				Account account;
				return accounts.TryGetValue(clide ?? "", out account) ? account : null;
			}
		}

		/// <summary>A new account that has raced elsewhere: its stored profile holds its name and high score; it sits in the league tier.</summary>
		public Account AddPlayer(string name, long highScore, int leagueTier = 1)
		{
			lock (sync)
			{
				Account account = CreateAccount(NewCinta());
				account.LeagueTier = leagueTier;
				account.StoreProfile(new UserProfileTO { Name = name, Stats = new[] { new StatEntryTO { Stat = com.torvinex.pangolin.config.StatType.HighScore, Amount = highScore } } });
				return account;
			}
		}

		/// <summary>A copy of the last profile the account sent; null when it sent none.</summary>
		public UserProfileTO GetProfile(string clide)
		{
			lock (sync)
			{
				Account account = GetAccount(clide);
				return account == null || account.Profile == null ? null : ProtoInput.FromBytes<UserProfileTO>(account.Profile.ToBytes());
			}
		}

		/// <summary>The global leaderboard: accounts with a stored profile, best high score first.</summary>
		public IList<LeagueRoomEntryTO> HighScores
		{
			get
			{
				lock (sync)
				{
					return Ranked().Select(a => a.Entry()).ToList();
				}
			}
		}
	}
}
