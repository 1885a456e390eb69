// Stand-in for the game's server: the user service (logins by device cinta, bans, account
// recovery by code).
using System;
using System.Collections.Generic;
using System.IO;
using com.torvinex.rpc;
using com.torvinex.rpc.userservice;
using raksha;

namespace GameServer
{
	public partial class GameServerHost
	{
		private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		private readonly Dictionary<string, Account> byCinta = new Dictionary<string, Account>();
		private readonly Dictionary<string, string> recoveryCodes = new Dictionary<string, string>();
		private readonly HashSet<string> banned = new HashSet<string>();
		private readonly Random random = new Random();
		private int nextClide = 1;

		/// <summary>
		/// A file of banned clides (one a line, or separated by commas), re-read on each login and
		/// added to the ones banned through Ban. Default: banned.txt beside the program.
		/// </summary>
		public string BannedFile { get; set; } = Path.Combine(AppContext.BaseDirectory, "banned.txt");

		/// <summary>
		/// While this file exists the server is in maintenance (checked on each Sync, which says so in
		/// the profile it sends). Default: maintenance.txt beside the program.
		/// </summary>
		public string MaintenanceFile { get; set; } = Path.Combine(AppContext.BaseDirectory, "maintenance.txt");

		/// <summary>Whether each new account gets a recovery code, printed to the console (the console program sets it).</summary>
		public bool PrintRecoveryCodes { get; set; }

		/// <summary>Refuses the clide's logins (FORBIDDEN) until Unban.</summary>
		public void Ban(string clide)
		{
			lock (sync)
			{
				banned.Add(clide);
			}
		}

		/// <summary>Lifts a ban made through Ban or --banned (not one listed in BannedFile).</summary>
		public void Unban(string clide)
		{
			lock (sync)
			{
				banned.Remove(clide);
			}
		}

		public bool IsBanned(string clide)
		{
			lock (sync)
			{
				return banned.Contains(clide) || BannedInFile().Contains(clide);
			}
		}

		/// <summary>
		/// Issues a recovery code for the clide's account: RecoverLogin with it answers the account's
		/// cinta. Null for an unknown clide.
		/// </summary>
		public string IssueRecoveryCode(string clide)
		{
			lock (sync)
			{
				if (!accounts.ContainsKey(clide ?? ""))
				{
					return null;
				}
				string code;
				do
				{
					code = RandomText("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 8);
				}
				while (recoveryCodes.ContainsKey(code));
				recoveryCodes[code] = clide;
				return code;
			}
		}

		private CallHandler UserCall(int rpcType)
		{
			switch ((ReqRepType)rpcType)
			{
				case ReqRepType.Login:
					return Login;
				case ReqRepType.RecoverLogin:
					return RecoverLogin;
				default:
					return null;
			}
		}

		/// <summary>An empty cinta gets a new account; an unknown one gets a new account with that cinta.</summary>
		private ProtoItem Login(Account caller, Request request)
		{
			var login = Body<LoginReq>(request);
			Account account;
			string how = "known cinta";
			if (string.IsNullOrEmpty(login.cinta) || !byCinta.TryGetValue(login.cinta, out account))
			{
				account = CreateAccount(string.IsNullOrEmpty(login.cinta) ? NewCinta() : login.cinta);
				how = "new account";
			}
			if (IsBanned(account.Clide))
			{
				Note(how + " " + account.Clide + ", banned: FORBIDDEN");
				return new LoginResp { status = ReqRepStatus.FORBIDDEN };
			}
			Note(how + " " + account.Clide);
			return new LoginResp { status = ReqRepStatus.OK, clide = account.Clide, cinta = account.Cinta };
		}

		/// <summary>
		/// A code the server issued answers its account's cinta, once the account holds a profile
		/// (before that it is refused as an unknown code). With consume the code is used up and
		/// the account moves to a new cinta: the old device's cinta no longer reaches it, and the
		/// account's next Syncs say restorePending until CompleteRestoreAudit.
		/// </summary>
		private ProtoItem RecoverLogin(Account caller, Request request)
		{
			var recover = Body<RecoverLoginReq>(request);
			string clide;
			if (!recoveryCodes.TryGetValue(recover.code ?? "", out clide) || accounts[clide].Profile == null)
			{
				Note(clide == null ? "unknown code" : "code of " + clide + ", which holds no profile");
				return new RecoverLoginResp { status = ReqRepStatus.NOT_FOUND };
			}
			Account account = accounts[clide];
			if (recover.consume)
			{
				recoveryCodes.Remove(recover.code);
				byCinta.Remove(account.Cinta);
				account.Cinta = NewCinta();
				byCinta[account.Cinta] = account;
				account.RestorePending = true;
				Note("code consumed, " + clide + " moved to a new cinta");
			}
			else
			{
				Note("code kept, " + clide);
			}
			return new RecoverLoginResp { status = ReqRepStatus.OK, cinta = account.Cinta };
		}

		private Account CreateAccount(string cinta)
		{
			string clide;
			do
			{
				clide = "C" + nextClide++;
			}
			while (accounts.ContainsKey(clide));
			var account = new Account(clide, cinta);
			accounts[clide] = account;
			byCinta[cinta] = account;
			if (PrintRecoveryCodes)
			{
				Log("recovery code for " + clide + ": " + IssueRecoveryCode(clide));
			}
			return account;
		}

		private string NewCinta()
		{
			string cinta;
			do
			{
				cinta = RandomText("0123456789abcdef", 32);
			}
			while (byCinta.ContainsKey(cinta));
			return cinta;
		}

		private string RandomText(string alphabet, int length)
		{
			var chars = new char[length];
			for (int i = 0; i < length; i++)
			{
				chars[i] = alphabet[random.Next(alphabet.Length)];
			}
			return new string(chars);
		}

		private HashSet<string> BannedInFile()
		{
			if (string.IsNullOrEmpty(BannedFile) || !File.Exists(BannedFile))
			{
				return new HashSet<string>();
			}
			return new HashSet<string>(File.ReadAllText(BannedFile)
				.Split(new[] { ',', '\n', '\r', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
		}
	}
}
