// Stand-in for UnityEngine's Animator, its state machine behaviours, and AudioSource.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string stateName;

		public float normalizedTime { get; internal set; }

		public bool IsName(string name) { return stateName == name; }
	}

	public class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	/// <summary>Plays named states of set lengths; what a controller asset holds is added by the host.</summary>
	public class Animator : Behaviour
	{
		private readonly Dictionary<string, float> stateLengths = new Dictionary<string, float>();
		private readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
		private string defaultState;
		private AnimatorStateInfo state;
		private float stateTime;

		public void AddState(string stateName, float length, bool isDefault = false)
		{
			stateLengths[stateName] = length;
			if (isDefault) defaultState = stateName;
		}

		public void AddBehaviour(StateMachineBehaviour behaviour) { behaviours.Add(behaviour); }

		public T GetBehaviour<T>() where T : StateMachineBehaviour
		{
			foreach (var behaviour in behaviours)
			{
				if (behaviour is T found) return found;
			}
			return null;
		}

		public void Play(string stateName)
		{
			state = new AnimatorStateInfo { stateName = stateName };
			stateTime = 0f;
		}

		internal override void Tick()
		{
			if (state.stateName == null)
			{
				if (defaultState == null) return;
				Play(defaultState);
			}
			stateTime += Time.deltaTime;
			float length;
			state.normalizedTime = stateLengths.TryGetValue(state.stateName, out length) && length > 0 ? stateTime / length : float.MaxValue;
			foreach (var behaviour in behaviours.ToArray()) behaviour.OnStateUpdate(this, state, 0);
		}
	}

	/// <summary>No speaker here: each play is logged with its clip and volume.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }

		public float volume { get; set; } = 1f;

		public float time { get; set; }

		public bool isPlaying { get; private set; }

		public void Play()
		{
			time = 0f;
			isPlaying = clip != null;
			if (isPlaying) Debug.Log(string.Format("sound: {0} (volume {1:0.00})", clip.name, volume));
		}

		public void PlayOneShot(AudioClip oneShot, float volumeScale)
		{
			if (oneShot != null) Debug.Log(string.Format("sound: {0} (volume {1:0.00})", oneShot.name, volume * volumeScale));
		}

		internal override void Tick()
		{
			if (isPlaying) time += Time.deltaTime;
		}
	}
}
