using UnityEngine;

/// <summary>Sound effects and the background music, from Resources; silent while muted.</summary>
public static class Sounds {
	static AudioSource effects, music;

	static AudioSource Source(ref AudioSource source, string name) {
		if (!source) {
			source = new GameObject(name).AddComponent<AudioSource>();
		}
		return source;
	}

	static bool Muted {
		get { return ModelLocator.GetModelInstance<Stats>().muted; }
	}

	public static void PlaySound(string name) {
		if (string.IsNullOrEmpty(name) || Muted) {
			return;
		}
		Source(ref effects, "Sounds").PlayOneShot(Resources.Load<AudioClip>(name));
	}

	/// <summary>Loops the music; the same music asked again plays on.</summary>
	public static void PlayInBackground(string name, float volume) {
		var source = Source(ref music, "Music");
		var clip = Resources.Load<AudioClip>(name);
		source.volume = volume;
		if (source.clip == clip && source.isPlaying) {
			return;
		}
		source.clip = clip;
		source.loop = true;
		if (Muted) {
			source.Stop();
		} else {
			source.Play();
		}
	}

	/// <summary>The music stops while muted and plays on again when not.</summary>
	public static void FollowMuted() {
		var source = Source(ref music, "Music");
		if (Muted) {
			source.Stop();
		} else if (!source.isPlaying) {
			source.Play();
		}
	}
}
