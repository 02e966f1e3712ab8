/*
 * Behavior Designer task nodes that work on a creature through a shared js5Root. The init action
 * returns Failure on every tick. The ragdoll conditional succeeds only while the creature's ghost
 * reports ragdoll. The wander action never finishes.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskDescription("BTree実行の際の初期化を行う")]
[TaskCategory("JS5Plus")]
public class js5BhDInitActions : Action
{
    public SharedJSRoot _root;

    public override void OnAwake()
    {
    }

    public override void OnStart()
    {

    }

    public override TaskStatus OnUpdate()
    {
        return TaskStatus.Failure;
    }

    public override void OnEnd()
    {

    }
}

[TaskDescription("ラグドール時スキップ")]
[TaskCategory("JS5Plus")]
public class js5BhDIsRagdoll : Conditional
{
    public SharedJSRoot _root;

    public override void OnAwake()
    {
    }

    public override void OnStart()
    {

    }

    public override TaskStatus OnUpdate()
    {
        if (_root.Value._Ghost.IsRagdoll())
        {
            return TaskStatus.Success;
        }

        return TaskStatus.Failure;
    }

    public override void OnEnd()
    {

    }
}

[TaskDescription("ランダム徘徊")]
[TaskCategory("JS5Plus")]
public class js5BhDRandomWalk : Action
{
    public SharedJSRoot _root;

    public override void OnAwake()
    {
    }

    public override void OnStart()
    {

    }

    public override TaskStatus OnUpdate()
    {
        // The first tick that finds a different state only asks for the transition. A random move
        // target is set only once the animator reports rig|Moving. Both paths return Running, so
        // the tree leaves this task only through an interrupt.
        if (_root.Value._Anim.GetCurrentStateName() != "rig|Moving")
        {
            _root.Value._Anim.MakeTransition("rig|Moving");
            return TaskStatus.Running;
        }

        _root.Value._Think.SetMoveTargetRandom();

        return TaskStatus.Running;
    }

    public override void OnEnd()
    {

    }
}
