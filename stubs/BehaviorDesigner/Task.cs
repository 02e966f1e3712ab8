// Stand-in for Behavior Designer's task types (not the real asset): Task, Action, Conditional, TaskStatus and the task attributes.
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	public enum TaskStatus { Inactive, Failure, Success, Running }

	public abstract class Task
	{
		protected GameObject gameObject;
		protected Transform transform;
		bool _running;

		public BehaviorTree Owner { get; private set; }

		public virtual void OnAwake() {}
		public virtual void OnStart() {}
		public virtual TaskStatus OnUpdate() { return TaskStatus.Success; }
		public virtual void OnEnd() {}

		// First tick: OnAwake. A task that finished (Success or Failure) gets OnEnd and starts again with OnStart on the next tick.
		internal TaskStatus Tick(BehaviorTree owner)
		{
			if (Owner == null) {
				Owner = owner;
				gameObject = owner.gameObject;
				transform = owner.transform;
				OnAwake();
			}
			if (!_running) {
				_running = true;
				OnStart();
			}
			TaskStatus status = OnUpdate();
			if (status == TaskStatus.Success || status == TaskStatus.Failure) {
				_running = false;
				OnEnd();
			}
			return status;
		}
	}

	public abstract class Action : Task {}

	public abstract class Conditional : Task {}

	public class TaskDescriptionAttribute : System.Attribute
	{
		public readonly string Description;
		public TaskDescriptionAttribute(string description) { Description = description; }
	}

	public class TaskCategoryAttribute : System.Attribute
	{
		public readonly string Category;
		public TaskCategoryAttribute(string category) { Category = category; }
	}
}
