// Stand-in for Behavior Designer's BehaviorTree and shared variables (not the real asset): runs a flat list of leaf tasks, each frame.
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	public abstract class SharedVariable {}

	public abstract class SharedVariable<T> : SharedVariable
	{
		public T Value { get; set; }
	}

	public class BehaviorTree : MonoBehaviour
	{
		List<Task> _tasks = new List<Task>();

		public void AddTask(Task task) { _tasks.Add(task); }

		void Update()
		{
			for (int i = 0; i < _tasks.Count; i++) _tasks[i].Tick(this);
		}
	}
}
