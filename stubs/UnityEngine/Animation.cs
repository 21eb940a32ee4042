// Stand-in for Unity's legacy Animation and the Animator: clips are timers that run for a set length, so IsPlaying ends.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }

	// A handle that tests false once the thing it tracks is gone.
	public class TrackedReference
	{
		public static bool operator ==(TrackedReference x, TrackedReference y) => ReferenceEquals(x, y);
		public static bool operator !=(TrackedReference x, TrackedReference y) => !ReferenceEquals(x, y);
		public static implicit operator bool(TrackedReference exists) => !ReferenceEquals(exists, null);
		public override bool Equals(object o) => ReferenceEquals(this, o);
		public override int GetHashCode() => base.GetHashCode();
	}

	public class AnimationClip : Object
	{
		public float length { get; set; } = Animation.DefaultClipLength;
	}

	public class AnimationState : TrackedReference
	{
		public string name { get; internal set; }
		public float length { get; internal set; }
		public float time;
		public float speed = 1f;
		public bool enabled;

		public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }
	}

	public class Animation : Behaviour, IEnumerable
	{
		internal const float DefaultClipLength = 1f;

		// The clip states belong to one component (by instance id); a copy made by Instantiate rebuilds its own from the original's.
		int m_ownerId;
		Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();
		[NonSerialized] List<string> m_queue = new List<string>();

		public AnimationClip clip;
		public AnimationCullingType cullingType = AnimationCullingType.BasedOnRenderers;

		Dictionary<string, AnimationState> States
		{
			get
			{
				if (m_ownerId == GetInstanceID()) return m_states;
				var own = new Dictionary<string, AnimationState>();
				if (m_states != null)
					foreach (AnimationState s in m_states.Values) own[s.name] = new AnimationState { name = s.name, length = s.length, speed = s.speed };
				m_states = own;
				m_queue = new List<string>();
				m_ownerId = GetInstanceID();
				return own;
			}
		}

		// For the host: how long the named clip runs (float.PositiveInfinity for a loop). Unknown clips run DefaultClipLength.
		public void SetClipLength(string name, float seconds) => State(name).length = seconds;

		AnimationState State(string name)
		{
			var states = States;
			if (!states.TryGetValue(name, out AnimationState s))
			{
				float length = clip != null && clip.name == name ? clip.length : DefaultClipLength;
				states[name] = s = new AnimationState { name = name, length = length };
			}
			return s;
		}

		// Known clips: those set by the host, the default clip and any clip played so far.
		public AnimationState this[string name]
		{
			get
			{
				if (States.TryGetValue(name, out AnimationState s)) return s;
				return clip != null && clip.name == name ? State(name) : null;
			}
		}

		public bool isPlaying { get { foreach (AnimationState s in States.Values) if (s.enabled) return true; return false; } }

		public bool IsPlaying(string name) => States.TryGetValue(name, out AnimationState s) && s.enabled;

		public bool Play() => Play(PlayMode.StopSameLayer);

		public bool Play(PlayMode mode)
		{
			if (clip != null) return Play(clip.name, mode);
			foreach (string name in States.Keys) return Play(name, mode);
			return false;
		}

		// Every clip is on one layer, so both modes stop the others; a clip already playing is not rewound.
		public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
		{
			AnimationState target = State(animation);
			foreach (AnimationState s in m_states.Values)
				if (s != target) { s.enabled = false; s.time = 0f; }
			m_queue.Clear();
			target.enabled = true;
			return true;
		}

		// Starts once every other clip has finished.
		public AnimationState PlayQueued(string animation)
		{
			AnimationState s = State(animation);
			if (isPlaying) m_queue.Add(animation);
			else { s.time = 0f; s.enabled = true; }
			return s;
		}

		public void Stop()
		{
			foreach (AnimationState s in States.Values) { s.enabled = false; s.time = 0f; }
			m_queue.Clear();
		}

		public void Rewind() { foreach (AnimationState s in States.Values) s.time = 0f; }

		public void Sample() { }

		public IEnumerator GetEnumerator() => new List<AnimationState>(States.Values).GetEnumerator();

		internal void Advance(float dt)
		{
			var states = States;
			bool playing = false;
			foreach (AnimationState s in states.Values)
			{
				if (!s.enabled) continue;
				s.time += dt * s.speed;
				if ((s.speed > 0f && s.time >= s.length) || (s.speed < 0f && s.time <= 0f)) { s.enabled = false; s.time = 0f; }
				else playing = true;
			}
			if (!playing && m_queue.Count > 0)
			{
				AnimationState next = State(m_queue[0]);
				m_queue.RemoveAt(0);
				next.time = 0f;
				next.enabled = true;
			}
		}

		// Called by the frame loop after Update: moves every live, enabled Animation and Animator on by dt.
		internal static void InternalAdvance(float dt)
		{
			foreach (Animation a in new List<Animation>(Engine.LiveComponents<Animation>()))
				if (a.enabled && a.gameObject.activeInHierarchy) a.Advance(dt);
			foreach (Animator a in Engine.LiveComponents<Animator>())
				if (a.enabled && a.gameObject.activeInHierarchy) a.m_time += dt;
		}
	}

	public struct AnimatorStateInfo
	{
		public float normalizedTime;
		public float length;
	}

	public class Animator : Behaviour
	{
		internal float m_time;

		public void Play(string stateName) => m_time = 0f;

		// Ends the editor's recorded playback mode, which the stand-in never enters.
		public void StopPlayback() { }

		// Every state lasts the default clip length; time keeps counting past its end as in Unity.
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
			new AnimatorStateInfo { length = Animation.DefaultClipLength, normalizedTime = m_time / Animation.DefaultClipLength };
	}
}
