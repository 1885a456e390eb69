/*
 * Keeps one file per persisted network request under the app's persistent data path, so queued
 * commands outlive a restart. A static scan maps each concrete request type's record type to its
 * command type. StoreItem writes a command's record under the next id, DiscardItem deletes it, and
 * LoadLog rebuilds the commands in id order. Ids come from a counter kept in its own file, and a
 * dictionary ties each live command to its id.
 */
using System;
using System.IO;
using System.Collections.Generic;
using raksha;
using UnityEngine;

public class NetworkTransactionLog {

	/// <summary>
	/// Filled once by the static constructor; LoadLog uses it to choose which command to build for
	/// a deserialized record.
	/// </summary>
	public readonly static Dictionary<Type, Type> commandTypeByPersistedType = new Dictionary<Type, Type>();

	public NetworkTransactionLog() {
		string dir = GetTransactionDirectory();
		Directory.CreateDirectory(dir);
	}

	static NetworkTransactionLog() {
		Type queuableType = typeof(IPersistedNetworkRequest);
		// Each concrete type needs a parameterless constructor, because one instance is built just
		// to ask for its record type; when two commands share a record type, the one found later
		// wins.
		foreach (var cmdType in typeof(NetworkManager).Assembly.GetTypes()) {
			if (queuableType.IsAssignableFrom(cmdType) && !cmdType.IsAbstract && !cmdType.IsInterface) {
				Debug.Log("Found queuable request type: " + cmdType);
				IPersistedNetworkRequest cmd = Activator.CreateInstance(cmdType) as IPersistedNetworkRequest;
				commandTypeByPersistedType[cmd.GetPersistedType()] = cmdType;
			}
		}
	}

	/// <summary>
	/// -1 means the counter has not been read yet; the getter then loads it lazily.
	/// </summary>
	long persistentId = -1;

	// This dictionary is kept in memory because if we re-saved every time, we make the player wait
	// for expensive storage operations slowing down the game.
	public readonly Dictionary<IPersistedNetworkRequest, long> persistentIdsByRequest = new Dictionary<IPersistedNetworkRequest, long>();

	long PersistentId {
		get {
			if (persistentId == -1) {
				persistentId = 0;
				string path = GetTransactionFilename("persistentId");
				if (File.Exists(path)) {
					var bytes = File.ReadAllBytes(path);
					// A missing file, or one shorter than 8 bytes, leaves the counter at 0.
					if (bytes.Length >= 8) {
						persistentId = BitConverter.ToInt64(bytes, 0);
					}
				}
			}
			return persistentId;
		}
		// Each change is written straight to the persistentId file, so the next id outlives a
		// restart.
		set {
			if (persistentId != value) {
				persistentId = value;
				string path = GetTransactionFilename("persistentId");
				var bytes = BitConverter.GetBytes(persistentId);
				File.WriteAllBytes(path, bytes);
			}
		}
	}

	public void StoreItem(IPersistedNetworkRequest cmd) {
		long id;
		if (!persistentIdsByRequest.TryGetValue(cmd, out id)) {
			// This is a post-increment: with the counter at 5 the command gets id 5, and the
			// setter persists 6.
			id = PersistentId++;
			persistentIdsByRequest[cmd] = id;
			string path = GetTransactionFilename("" + id);
			var persisted = cmd.Save();
			persisted.id = id;
			var bytes = ProtoOutput.ToBytes(persisted, 128);
			File.WriteAllBytes(path, bytes);
		} else {
			Logger.WarnCh("net", "Not storing item ", cmd, "as it already has id", id);
		}
	}

	public void DiscardItem(IPersistedNetworkRequest item) {
		long id;
		if (persistentIdsByRequest.TryGetValue(item, out id)) {
			DiscardItem(id);
			persistentIdsByRequest.Remove(item);
		} else {
			Logger.WarnCh("comms", "Unable to delete", item, "from transaction log, can't find id");
		}
	}

	public void DiscardItem(long id) {
		string idAsString = "" + id;
		string filename = GetTransactionFilename(idAsString);
		File.Delete(filename);
		Logger.InfoCh("comms", "Discarding from transaction log", filename);
	}

	public List<IPersistedNetworkRequest> LoadLog() {
		string dir = GetTransactionDirectory();

		List<IPersistedNetworkRequest> allItems = new List<IPersistedNetworkRequest>();
		// Names that don't parse as a long, such as persistentId, are ignored.
		string[] allFiles = Directory.GetFiles(dir);
		List<long> ids = new List<long>();
		foreach (string file in allFiles) {
			string filenameWithoutExt = Path.GetFileNameWithoutExtension(file);
			long id;
			if (long.TryParse(filenameWithoutExt, out id)) {
				ids.Add(id);
			}
		}

		// Sort the ids so the log is in order.
		ids.Sort((long a, long b) => (int)(a - b));

		// Load the log in order.
		long maxId = long.MinValue;
		foreach (var id in ids) {
			string file = GetTransactionFilename(id.ToString());
			Type cmdType = null;
			try {
				byte[] bytes = File.ReadAllBytes(file);
				var persisted = ProtoInput.FromBytes<BaseCommsPersistence>(bytes);
				// A record with no registered command is skipped and its file kept, yet its id
				// still counts toward maxId.
				if (commandTypeByPersistedType.TryGetValue(persisted.GetType(), out cmdType)) {
					var cmd = (IPersistedNetworkRequest)Activator.CreateInstance(cmdType);
					cmd.Load(persisted);
					// A command rejected by IsValid has its file deleted and is left out of the
					// result.
					if (cmd.IsValid()) {
						persistentIdsByRequest[cmd] = id;
						allItems.Add(cmd);
						Logger.InfoCh("comms", "Reloaded log item ", id, "from file", file, cmdType, "gc=", cmd.GameConfigVersion, "lc=", cmd.LangConfigVersion, "av=", persisted.analyticsData != null ? persisted.analyticsData.app.version : null);
					} else {
						Logger.WarnCh("comms", "Dropping reloaded log item ", id, "from file", file, cmdType, "gc=", cmd.GameConfigVersion, "lc=", cmd.LangConfigVersion, "av=", persisted.analyticsData != null ? persisted.analyticsData.app.version : null);
						DiscardItem(id);
					}
				}
			} catch (Exception exception) {
				// A file that fails to read, parse or load is deleted and does not raise maxId.
				Logger.ErrorCh("comms", 24, "Failed to restore transaction log item", id, cmdType, "from file", file, exception.Message, exception.StackTrace);
				DiscardItem(id);
				continue;
			}
			maxId = id;
		}

		// Make sure our Id allocation doesn't make new effect filenames in the log.
		if (PersistentId <= maxId) {
			PersistentId = maxId + 1;
		}

		return allItems;
	}

	private static byte[] ReadAllBytes(BinaryReader reader) {
		using (MemoryStream ms = new MemoryStream()) {
		    byte[] buffer = new byte[4096];
		    int count;
		    while ((count = reader.Read(buffer, 0, buffer.Length)) != 0) {
		        ms.Write(buffer, 0, count);
		    }
		    return ms.ToArray();
		}
	}

	static string GetTransactionFilename(string filename) {
		return Path.Combine(GetTransactionDirectory(), filename);
	}

	static string GetTransactionDirectory() {
		return Path.Combine(Application.persistentDataPath, "network-transactions");
	}

	/// <summary>
	/// Deletes every file in the directory, the counter file included; in-memory ids are untouched.
	/// </summary>
	public static void WipeTransactionLog() {
		foreach (string file in Directory.GetFiles(GetTransactionDirectory())) {
			Debug.Log("Deleting " + file);
			File.Delete(file);
		}
	}


}
