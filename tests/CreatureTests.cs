/*
 * Checks three things by stepping EngineLoop frame by frame: that a js5Root runs one Co at a time,
 * each with an optional rollback callback; that a creature leaves the js5World list; and that
 * js5Anim resolves and sequences animator state names. Each test starts from EngineLoop.Reset,
 * through MakeWorld or MakeAnimated, before making any object. Counting raises _Steps once each
 * time it is resumed, so a test can see whether a Co is still advancing. Locals captured by the
 * rollback lambdas count when, and how often, a rollback fires.
 */
using System.Collections;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit runs the tests of one collection one after another, which these tests need because they
/// all reset and step EngineLoop through static calls.
/// </summary>
[Collection("engine")]
public class CreatureTests
{
  /// <summary>
  /// xUnit makes a new CreatureTests for each test, so this count starts at zero in every test.
  /// </summary>
  int _Steps;

  // A world and a creature root with only what js5Root's Co manager and DestroyJS touch; the
  // other scripts are disabled so their Start never runs.
  static js5Root MakeCreature(string name)
  {
    GameObject go = new GameObject(name);
    go.AddComponent<js5Ghost>().enabled = false;
    js5Think think = go.AddComponent<js5Think>();
    think.enabled = false;
    // The marker is a separate object named after the creature, so
    // DestroyJSLeavesTheWorldListAtEndOfFrame can look it up by that name to check that it went
    // with the creature.
    think.moveMarker = new GameObject(name + "Marker");
    return go.AddComponent<js5Root>();
  }

  static js5World MakeWorld()
  {
    // The reset comes before any object is made, so the world and creatures of this test are made
    // after it and are not cleared by it.
    EngineLoop.Reset();
    js5World world = new GameObject("GameWorld").AddComponent<js5World>();
    // Disabled so the engine loop does not run the world's own Start or Update; the tests call its
    // methods directly.
    world.enabled = false;
    return world;
  }

  /// <summary>
  /// Never ends on its own, so _Steps equals the number of steps in which this Co was resumed.
  /// </summary>
  IEnumerator Counting()
  {
    while (true)
    {
      _Steps++;
      yield return null;
    }
  }

  [Fact]
  public void NewCoInterruptsTheRunningOneAndRunsItsRollback()
  {
    MakeWorld();
    js5Root root = MakeCreature("JS");
    int oldRollbacks = 0, newRollbacks = 0;
    // The first Co is stepped once, so it is really running before the second StartCo replaces it.
    root.StartCo(Counting(), () => oldRollbacks++);
    EngineLoop.Step();
    // An empty enumerator is enough for the second Co; its returned id is compared with
    // IsRunningCoID at the end.
    int id = root.StartCo(new object[0].GetEnumerator(), () => newRollbacks++);
    // Read after the replacement: if the old Counting were still being resumed, the next step
    // would raise _Steps past this value.
    int steps = _Steps;
    EngineLoop.Step();
    // The interrupted Co's rollback runs exactly once and the new Co's does not run. The new id is
    // still reported after the step, although its enumerator has nothing to yield.
    Assert.Equal(1, oldRollbacks);
    Assert.Equal(0, newRollbacks);
    Assert.Equal(steps, _Steps);
    Assert.Equal(id, root.IsRunningCoID());
  }

  [Fact]
  public void EndOfCoDropsTheRollback()
  {
    MakeWorld();
    js5Root root = MakeCreature("JS");
    int rollbacks = 0;
    root.StartCo(Counting(), () => rollbacks++);
    // After EndOfCo no Co is reported, which shows as a negative id.
    root.EndOfCo();
    Assert.True(root.IsRunningCoID() < 0);
    // A null rollback is accepted, and aborting this Co must not run the rollback that EndOfCo
    // dropped.
    root.StartCo(Counting(), null);
    root.AbotOfCo();
    Assert.Equal(0, rollbacks);
  }

  [Fact]
  public void AbortRunsTheRollbackOnce()
  {
    MakeWorld();
    js5Root root = MakeCreature("JS");
    int rollbacks = 0;
    root.StartCo(Counting(), () => rollbacks++);
    // Aborted twice and then replaced: a count of one means the rollback is cleared by the first
    // abort, so neither the second abort nor the new StartCo runs it again.
    root.AbotOfCo("test");
    root.AbotOfCo();
    root.StartCo(Counting(), null);
    Assert.Equal(1, rollbacks);
  }

  [Fact]
  public void PausedCoDoesNotAdvanceUntilResumed()
  {
    MakeWorld();
    js5Root root = MakeCreature("JS");
    root.StartCo(Counting(), null);
    EngineLoop.Step();
    root.PauseCurrentCo();
    // The count is read one step after the pause, so the check covers the next two steps and not
    // the step in which the pause took effect.
    EngineLoop.Step();
    int steps = _Steps;
    EngineLoop.Step();
    EngineLoop.Step();
    Assert.Equal(steps, _Steps);
    root.ResumeCurrentCo();
    EngineLoop.Step();
    EngineLoop.Step();
    // Two steps after resuming add exactly two, one per step.
    Assert.Equal(steps + 2, _Steps);
  }

  [Fact]
  public void DestroyJSLeavesTheWorldListAtEndOfFrame()
  {
    js5World world = MakeWorld();
    js5Root a = MakeCreature("A");
    js5Root b = MakeCreature("B");
    a.RegisterJS();
    b.RegisterJS();
    // As in js5World's forward loop on load: nothing leaves the list during the frame.
    a.DestroyJS();
    b.DestroyJS();
    // Right after DestroyJS both creatures are still counted.
    Assert.Equal(2, world.GetJSNum());
    // One step ends the frame; by then the list is empty and the destroyed creature compares equal
    // to null, as Unity's == does for a destroyed object.
    EngineLoop.Step();
    Assert.Equal(0, world.GetJSNum());
    Assert.True(a == null && GameObject.Find("AMarker") == null);
  }

  static js5Anim MakeAnimated()
  {
    EngineLoop.Reset();
    GameObject go = new GameObject("JS");
    Animator animator = go.AddComponent<Animator>();
    animator.AddState("rig|Moving");
    // KamePP gets 0.5 as its second argument. AnimSequencePlaysEachStateOnceThenTheNext relies on
    // it still playing after 0.3 and being over by 0.8.
    animator.AddState("rig|KamePP", 0.5f);
    return go.AddComponent<js5Anim>();
  }

  [Fact]
  public void AnimTakesNamesWithOrWithoutRigPrefixAndReportsTheRigForm()
  {
    js5Anim anim = MakeAnimated();
    // Given without the prefix, the state is expected to be registered under its rig| name.
    anim.MakeTransition("Moving");
    Assert.Equal("rig|Moving", anim.GetCurrentRegistStateName());
    EngineLoop.Run(0.2f);
    Assert.Equal("rig|Moving", anim.GetCurrentStateName());
    // The short name with 0 as the second argument is expected to report done after 0.2, and the
    // rig| form with the default argument is not; the test pins both results.
    Assert.True(anim.IsStateDone("Moving", 0f));
    Assert.False(anim.IsStateDone("rig|Moving"));
  }

  [Fact]
  public void AnimSequencePlaysEachStateOnceThenTheNext()
  {
    js5Anim anim = MakeAnimated();
    // Short and rig| names can be mixed in one sequence, with one int per state. At 0.3 the first
    // state is still playing; at 0.8 in total it has given way to rig|Moving.
    anim.MakeTransition(new string[] { "KamePP", "rig|Moving" }, new int[] { 0, 0 });
    EngineLoop.Run(0.3f);
    Assert.Equal("rig|KamePP", anim.GetCurrentStateName());
    EngineLoop.Run(0.5f);
    Assert.Equal("rig|Moving", anim.GetCurrentStateName());
  }
}
