// Stand-in for Behavior Designer's BehaviorTree and shared variables (not the real asset): runs its leaf tasks under one
// selector, each frame.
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

		// The task that ended the last tick, and what it returned.
		public Task EndingTask { get; private set; }
		public TaskStatus ExecutionStatus { get; private set; }

		// As a selector: the tasks in turn until one succeeds or runs.
		void Update()
		{
			for (int i = 0; i < _tasks.Count; i++)
			{
				EndingTask = _tasks[i];
				ExecutionStatus = _tasks[i].Tick(this);
				if (ExecutionStatus != TaskStatus.Failure) return;
			}
		}
	}
}
