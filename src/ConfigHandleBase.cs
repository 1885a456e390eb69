// Loading of a config database (a RakshaRoot: GameConfig, LangConfig).
//
// Where the data comes from, first match wins:
//   1. the cache file GetCachePath() (<persistentDataPath>/<Name>.bytes): the raksha bytes the CMS
//      served, read with ProtoInput.FromBytes (a cache that cannot be read is logged and skipped);
//   2. the baked config shipped with the app: Resources/Config/<Name>.json.
//
// Layout of the baked JSON (Newtonsoft.Json):
//   - an object is a RakshaItem; its members are the item's public fields by name (properties
//     are never read), e.g. {"id": "car_01", "speed": 12.5, "defaultSkin_id": "skin_red"};
//     a member the class does not have is an error, a field left out keeps its initial value;
//   - an enum is its member name ("SoftCurrency1") or number;
//   - references to other items are their ids in the "..._id" fields, resolved through the root;
//   - where a field or array holds a subclass of its declared type (Reward[] holding
//     CurrencyReward), the object names its class first: {"$type": "CurrencyReward", ...}; the
//     plain class name is enough.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using raksha;
using UnityEngine;

/// <summary>A config database the app loads, caches and replaces at run time.</summary>
public abstract class ConfigHandleBase
{
	/// <summary>The config's name: its type for the CMS and the name of its files.</summary>
	public abstract string Name { get; }

	/// <summary>The version of the config in use.</summary>
	public abstract string Version { get; }

	/// <summary>Raised after the data was replaced by Reload.</summary>
	public event Action ConfigChanged;

	/// <summary>The file holding the CMS bytes of this config.</summary>
	public string GetCachePath()
	{
		return Path.Combine(Application.persistentDataPath, Name + ".bytes");
	}

	public void DeleteCached()
	{
		string path = GetCachePath();
		if (File.Exists(path))
		{
			File.Delete(path);
		}
	}

	/// <summary>Loads the data again: the cached bytes if there are any, else the baked config.</summary>
	public abstract void Reload();

	protected void FireConfigChanged()
	{
		if (ConfigChanged != null)
		{
			ConfigChanged();
		}
	}
}

/// <summary>The loading shared by the handlers; T is the root type of the database.</summary>
public abstract class ConfigHandleBase<T> : ConfigHandleBase where T : RakshaRoot
{
	private T bakedConfig;

	/// <summary>The config in use.</summary>
	public T Data { get; private set; }

	/// <summary>The config shipped with the app.</summary>
	public T BakedConfig
	{
		get
		{
			if (bakedConfig == null)
			{
				bakedConfig = ReadBaked();
			}
			return bakedConfig;
		}
	}

	protected ConfigHandleBase()
	{
		Data = Load();
	}

	public override void Reload()
	{
		Data = Load();
		FireConfigChanged();
	}

	private T Load()
	{
		T config = ReadCached() ?? BakedConfig;
		config.MakeCurrent();
		return config;
	}

	/// <summary>The cached CMS config, or null when there is none or it cannot be read.</summary>
	private T ReadCached()
	{
		string path = GetCachePath();
		if (!File.Exists(path))
		{
			return null;
		}
		try
		{
			T config = ProtoInput.FromBytes<T>(File.ReadAllBytes(path));
			config.AdoptItems();
			return config;
		}
		catch (Exception e)
		{
			Logger.ErrorCh("config", "Cannot read the cached", Name, "at", path, "; using the baked one:", e);
			return null;
		}
	}

	private T ReadBaked()
	{
		string resourcePath = "Config/" + Name;
		TextAsset asset = Resources.Load<TextAsset>(resourcePath);
		if (asset == null)
		{
			throw new FileNotFoundException("No baked config at Resources/" + resourcePath);
		}
		T config = JsonConvert.DeserializeObject<T>(asset.text, BakedJson.Settings);
		config.AdoptItems();
		return config;
	}

	private static class BakedJson
	{
		public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldsOnlyResolver(),
			TypeNameHandling = TypeNameHandling.Auto,
			SerializationBinder = new PlainNameBinder(),
			MissingMemberHandling = MissingMemberHandling.Error
		};
	}

	/// <summary>Reads and writes the public instance fields only, as raksha does.</summary>
	private sealed class FieldsOnlyResolver : DefaultContractResolver
	{
		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			return base.GetSerializableMembers(objectType).Where(m => m is FieldInfo).ToList();
		}
	}

	/// <summary>Maps "$type" to the config class of that plain name, and back.</summary>
	private sealed class PlainNameBinder : ISerializationBinder
	{
		private readonly Dictionary<string, Type> types = typeof(T).Assembly.GetTypes()
			.Where(t => typeof(RakshaItem).IsAssignableFrom(t))
			.GroupBy(t => t.Name)
			.ToDictionary(g => g.Key, g => g.First());

		public Type BindToType(string assemblyName, string typeName)
		{
			Type type;
			if (!types.TryGetValue(typeName, out type))
			{
				throw new JsonSerializationException("No config class named " + typeName);
			}
			return type;
		}

		public void BindToName(Type serializedType, out string assemblyName, out string typeName)
		{
			assemblyName = null;
			typeName = serializedType.Name;
		}
	}
}
