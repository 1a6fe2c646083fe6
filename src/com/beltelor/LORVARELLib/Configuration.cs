/*
 * Wraps a LitJson tree as IConfig. parse turns malformed JSON, or a root that is not an object,
 * into ConfigException. lookup walks dotted keys one object level at a time. Every opt* read goes
 * through opt, which checks the found node's JSON type before converting it, and the get* reads
 * turn none into ConfigException.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;
using LitJson;

namespace com.beltelor.LORVARELLib.Configuration {
	/// <summary>
	/// Read access to a JSON configuration. Keys may be dotted ("game.GUI") to walk nested objects;
	/// an opt* read of a missing key, or of a value of another type, gives none.
	/// </summary>
	public interface IConfig {
		Option<bool> optBool(string key);
		Option<int> optInt(string key);
		Option<float> optFloat(string key);
		Option<string> optString(string key);
		Option<List<string>> optStringList(string key);
		Option<IConfig> optSubConfig(string key);
		Option<IList<IConfig>> optSubConfigList(string key);
		string getString(string key);
		IConfig getSubConfig(string key);
	}

	public class ConfigException : Exception {
		public ConfigException(string message) : base(message) { }
	}

	public class Config : IConfig {
		readonly JsonData data;

		Config(JsonData data) { this.data = data; }

		public static IConfig parse(string json) {
			JsonData data;
			try {
				data = JsonMapper.ToObject(json);
			} catch (JsonException e) {
				throw new ConfigException("Invalid configuration: " + e.Message);
			}
			// A root that parses but is not an object is rejected here, rather than yielding a
			// config where every read gives none.
			if (data == null || !data.IsObject) throw new ConfigException("Configuration is not a JSON object");
			return new Config(data);
		}

		Option<JsonData> lookup(string key) {
			var current = data;
			// 'a.b' reads data['a']['b'], so a key that itself contains a dot can't be reached;
			// any level that is not an object, or that lacks the part, gives none.
			foreach (var part in key.Split('.')) {
				if (current == null || !current.IsObject || !current.ContainsKey(part)) return F.none<JsonData>();
				current = current[part];
			}
			return current == null ? F.none<JsonData>() : F.some(current);
		}

		Option<A> opt<A>(string key, Fn<JsonData, bool> isType, Fn<JsonData, A> read) {
			return lookup(key).flatMap(d => isType(d) ? F.some(read(d)) : F.none<A>());
		}

		public Option<bool> optBool(string key) { return opt(key, d => d.IsBoolean, d => (bool) d); }
		public Option<int> optInt(string key) { return opt(key, d => d.IsInt, d => (int) d); }
		public Option<string> optString(string key) { return opt(key, d => d.IsString, d => (string) d); }

		public Option<float> optFloat(string key) {
			// Ints widen to float, so 60 and 60.0 both read as 60.
			return opt(key, d => d.IsInt || d.IsDouble, d => d.IsInt ? (int) d : (float) (double) d);
		}

		public Option<List<string>> optStringList(string key) {
			return opt(key, d => d.IsArray, d => {
				var list = new List<string>();
				// Only the array is type-checked; a non-string item makes the cast throw instead
				// of giving none.
				for (var i = 0; i < d.Count; i++) list.Add((string) d[i]);
				return list;
			});
		}

		public Option<IConfig> optSubConfig(string key) {
			return opt<IConfig>(key, d => d.IsObject, d => new Config(d));
		}

		public Option<IList<IConfig>> optSubConfigList(string key) {
			return opt<IList<IConfig>>(key, d => d.IsArray, d => {
				var list = new List<IConfig>();
				// Items are not checked; a non-object item gives a Config whose every lookup
				// returns none.
				for (var i = 0; i < d.Count; i++) list.Add(new Config(d[i]));
				return list;
			});
		}

		public string getString(string key) {
			return optString(key).fold(() => { throw new ConfigException("Missing string: " + key); }, s => s);
		}

		public IConfig getSubConfig(string key) {
			return optSubConfig(key).fold(() => { throw new ConfigException("Missing object: " + key); }, c => c);
		}
	}
}
