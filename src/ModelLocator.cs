using System;
using System.Collections.Generic;

/// <summary>One shared instance of each model type, made when first asked for.</summary>
public static class ModelLocator {
	static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

	public static T GetModelInstance<T>() where T : new() {
		object instance;
		if (!instances.TryGetValue(typeof(T), out instance)) {
			instance = new T();
			instances[typeof(T)] = instance;
		}
		return (T)instance;
	}
}
