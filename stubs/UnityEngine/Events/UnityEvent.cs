// Stand-in for UnityEngine.Events (not the real engine): the UnityAction delegates and UnityEvent with runtime listeners (not copied by Instantiate, as in Unity).
namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	[System.Serializable]
	public class UnityEvent
	{
		[System.NonSerialized] UnityAction _calls;
		public void AddListener(UnityAction call) { _calls += call; }
		public void Invoke() { if (_calls != null) _calls(); }
	}

	[System.Serializable]
	public class UnityEvent<T0>
	{
		[System.NonSerialized] UnityAction<T0> _calls;
		public void AddListener(UnityAction<T0> call) { _calls += call; }
		public void Invoke(T0 arg0) { if (_calls != null) _calls(arg0); }
	}
}
