/*
 * Plays one-shot and effect sounds on AudioSource objects from ResourceCache's pool, and music on
 * one looping source kept across scene loads. A pooled source is free while it is inactive:
 * playing activates it, and Release stops and deactivates it. A source whose clip has ended stays
 * active until ReleaseFinished runs before the next play of that name, or until a stop call
 * returns it. _effectSounds ties effect sources to their PhantomParticle so one effect's sounds
 * can be stopped. _fades holds sources that are fading out, so they are neither released early nor
 * reused mid-fade.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using PP;

namespace Game
{
	/// <summary>
	/// plays the game's sounds on AudioSources of ResourceCache's pool; a key is "name|link" (the clip Audios/name),
	/// the music plays on one looping source. a fade time below zero stops at once.
	/// </summary>
	public static class SoundManager
	{
		public enum ESoundType
		{
			PhantomParticle,
		}

		// the sources ResourceCache preloads for the sounds of particle effects
		const string EFFECT_SOURCE = "pp_audio_source";

		static AudioSource _music;
		static Tweener _musicTweener;
		static Dictionary<AudioSource, PhantomParticle> _effectSounds = new Dictionary<AudioSource, PhantomParticle>();
		static Dictionary<AudioSource, Tweener> _fades = new Dictionary<AudioSource, Tweener>();

		/// <summary>
		/// ResourceCache.Create is called when the pool is null, so a sound can play before
		/// anything else has built the pool.
		/// </summary>
		static GameObjectCache Pool
		{
			get{
				if (ResourceCache.Pool == null)
				{
					ResourceCache.Create();
				}
				return ResourceCache.Pool;
			}
		}

		static AudioSource Music
		{
			get{
				// The music source is made from the AudioSource prefab on first use, and made
				// again if the old one was destroyed.
				if (_music == null)
				{
					GameObject obj = GameObject.Instantiate(Resources.Load("AudioSource")) as GameObject;
					obj.name = "bgm_audio_source";
					GameObject.DontDestroyOnLoad(obj);
					_music = obj.GetComponent<AudioSource>();
					_music.loop = true;
				}
				return _music;
			}
		}

		public static void Play(string key, float volume = 1f, float pitch = 1f)
		{
			// The pool search and the release go by the name before '|'. The full key goes to
			// GetObject so the link can be recorded when the sound loads.
			string name = key.Split('|')[0];
			ReleaseFinished(name);
			AudioSource source = Pool.GetObject(key, true).GetComponent<AudioSource>();
			PlaySource(source, volume, pitch);
		}

		// a sound of a particle effect, stopped with StopEffectSound(pp)
		public static AudioSource Play(AudioClip clip, float volume, float pitch, PhantomParticle pp)
		{
			ReleaseFinished(EFFECT_SOURCE);
			AudioSource source = GetEffectSource();
			source.clip = clip;
			PlaySource(source, volume, pitch);
			_effectSounds[source] = pp;
			return source;
		}

		// fadeOut: how long the music playing now fades out before this one fades in over fadeIn
		public static void PlayMusic(string key, float volume, float fadeIn, float fadeOut)
		{
			AudioClip clip = Resources.Load<AudioClip>(GameObjectCache.GetPath(key.Split('|')[0]));
			AudioSource music = Music;
			KillMusicTween();
			// With music playing, the new clip starts only when the fade-out completes.
			// KillMusicTween first drops any earlier tween, so a second call during a fade cancels
			// the first call's pending start.
			if (music.isPlaying && fadeOut > 0f)
			{
				_musicTweener = DOTween.To((value) => { music.volume = value; }, music.volume, 0f, fadeOut).OnComplete(() =>
				{
					StartMusic(clip, volume, fadeIn);
				});
			}
			else
			{
				StartMusic(clip, volume, fadeIn);
			}
		}

		public static void StopBGM(float fadeOut)
		{
			KillMusicTween();
			// Until music has first played there is no source to stop.
			if (_music == null)
			{
				return;
			}
			AudioSource music = _music;
			if (music.isPlaying && fadeOut > 0f)
			{
				_musicTweener = DOTween.To((value) => { music.volume = value; }, music.volume, 0f, fadeOut).OnComplete(() =>
				{
					music.Stop();
				});
			}
			else
			{
				music.Stop();
			}
		}

		public static void StopAllSound()
		{
			StopBGM(-1f);
			if (ResourceCache.Pool != null)
			{
				foreach (Transform child in ResourceCache.Pool.transform)
				{
					AudioSource source = child.GetComponent<AudioSource>();
					if (source != null && child.gameObject.activeSelf)
					{
						Stop(source, -1f);
					}
				}
			}
			// The loop walks a copy because Stop removes each source from _effectSounds.
			foreach (var source in new List<AudioSource>(_effectSounds.Keys))
			{
				Stop(source, -1f);
			}
		}

		public static void StopAllSoundByType(ESoundType type)
		{
			if (type == ESoundType.PhantomParticle)
			{
				foreach (var source in new List<AudioSource>(_effectSounds.Keys))
				{
					Stop(source, -1f);
				}
			}
		}

		public static void StopEffectSound(PhantomParticle pp, float fadeOut = -1f)
		{
			// The copy lets Stop remove entries while the loop runs.
			foreach (var kvp in new List<KeyValuePair<AudioSource, PhantomParticle>>(_effectSounds))
			{
				if (kvp.Value == pp)
				{
					Stop(kvp.Key, fadeOut);
				}
			}
		}

		static void PlaySource(AudioSource source, float volume, float pitch)
		{
			source.volume = volume;
			source.pitch = pitch;
			// Loop is cleared because a pooled source serves one-shots whatever it played before.
			source.loop = false;
			source.Play();
		}

		static void StartMusic(AudioClip clip, float volume, float fadeIn)
		{
			AudioSource music = Music;
			music.clip = clip;
			music.Play();
			if (fadeIn > 0f)
			{
				music.volume = 0f;
				_musicTweener = DOTween.To((value) => { music.volume = value; }, 0f, volume, fadeIn);
			}
			else
			{
				music.volume = volume;
			}
		}

		static void KillMusicTween()
		{
			if (_musicTweener != null)
			{
				_musicTweener.Kill();
				_musicTweener = null;
			}
		}

		// a free effect source of the pool, a new one as ResourceCache makes them when all play
		static AudioSource GetEffectSource()
		{
			GameObjectCache pool = Pool;
			GameObject obj = null;
			foreach (Transform child in pool.transform)
			{
				// A free source is an inactive child with this name, the same rule
				// GameObjectCache.GetObject uses.
				if (child.name == EFFECT_SOURCE && !child.gameObject.activeSelf)
				{
					obj = child.gameObject;
					break;
				}
			}
			if (obj == null)
			{
				obj = GameObject.Instantiate(Resources.Load("AudioSource")) as GameObject;
				obj.name = EFFECT_SOURCE;
				obj.transform.SetParent(pool.transform);
			}
			obj.SetActive(true);
			return obj.GetComponent<AudioSource>();
		}

		// sources whose clip has ended go back to the pool
		static void ReleaseFinished(string name)
		{
			foreach (Transform child in Pool.transform)
			{
				if (child.name != name || !child.gameObject.activeSelf)
				{
					continue;
				}
				AudioSource source = child.GetComponent<AudioSource>();
				// A source that is still fading is skipped, because its fade's OnComplete releases
				// it.
				if (source != null && !source.isPlaying && !_fades.ContainsKey(source))
				{
					Stop(source, -1f);
				}
			}
		}

		static void Stop(AudioSource source, float fadeOut)
		{
			Tweener fade;
			// Any running fade is killed first, so its OnComplete cannot release the source after
			// it has been handed out again.
			if (_fades.TryGetValue(source, out fade))
			{
				fade.Kill();
				_fades.Remove(source);
			}
			// The entries are removed before the null check, so a destroyed source leaves none
			// behind.
			_effectSounds.Remove(source);
			if (source == null)
			{
				return;
			}

			if (fadeOut > 0f && source.isPlaying)
			{
				// The setter checks for null because the source may be destroyed while the tween
				// runs.
				_fades[source] = DOTween.To((value) => { if (source != null) source.volume = value; }, source.volume, 0f, fadeOut).OnComplete(() =>
				{
					_fades.Remove(source);
					Release(source);
				});
			}
			else
			{
				Release(source);
			}
		}

		static void Release(AudioSource source)
		{
			if (source == null)
			{
				return;
			}
			source.Stop();
			// Going inactive is what marks the source free for GetObject and GetEffectSource.
			source.gameObject.SetActive(false);
		}
	}
}
