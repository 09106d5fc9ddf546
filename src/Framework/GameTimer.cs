using UnityEngine;

namespace Framework
{
	/// <summary>
	/// A countdown driven by its owner's Update calls. It starts stopped; Reset or StartTimer sets
	/// it running, and it stays running after it finishes until StopTimer.
	/// </summary>
	public class GameTimer
	{
		private float _length;
		private float _elapsed;

		public GameTimer(float length)
		{
			_length = length;
		}

		public bool running { get; private set; }

		public bool hasFinished
		{
			get { return _elapsed >= _length; }
		}

		public float percentageDone
		{
			get { return _length <= 0f ? 1f : Mathf.Clamp01(_elapsed / _length); }
		}

		/// <summary>
		/// Advances a running timer; true when it has finished.
		/// </summary>
		public bool Update(float deltaTime)
		{
			if (running)
			{
				_elapsed += deltaTime;
			}
			return hasFinished;
		}

		/// <summary>
		/// Back to the full length, and running.
		/// </summary>
		public void Reset()
		{
			_elapsed = 0f;
			running = true;
		}

		public void StartTimer()
		{
			running = true;
		}

		public void StopTimer()
		{
			running = false;
		}

		public void SetTimerLength(float length)
		{
			_length = length;
		}

		public float GetTimerLength()
		{
			return _length;
		}

		public float GetTimeRemaining()
		{
			return Mathf.Max(0f, _length - _elapsed);
		}
	}
}
