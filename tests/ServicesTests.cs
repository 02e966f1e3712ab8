/*
 * Drives a freshly built scene through text commands and checks engine-side services on a running
 * creature. StartWithOneCreature seeds the game, starts it and waits 3 s, then returns the one
 * js5Root in the scene. Output captures what Console receives while given commands run. The tests
 * cover Behavior Designer tasks ticking against that creature, the debug checker components and
 * sound test keys, and the info panel's message queue with its key hints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using JS5Host;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class ServicesTests
{
  // The tasks as the tree runs them, keeping what their last tick returned.
  class InitProbe : js5BhDInitActions
  {
    public TaskStatus Last;
    public override TaskStatus OnUpdate() { return Last = base.OnUpdate(); }
  }

  class RagdollProbe : js5BhDIsRagdoll
  {
    public TaskStatus Last;
    public override TaskStatus OnUpdate() { return Last = base.OnUpdate(); }
  }

  static js5Root StartWithOneCreature()
  {
    Scene.Build();
    Commands.Run("seed 1");
    Commands.Run("click Start");
    Commands.Run("wait 3");
    // Single throws unless exactly one object carries a js5Root, so starting must spawn precisely
    // one creature.
    return EngineLoop.SceneObjects.Select(g => g.GetComponent<js5Root>()).Single(r => r != null);
  }

  // What Debug.Log and the sound printing write while the commands run.
  static string Output(params string[] lines)
  {
    TextWriter old = Console.Out;
    StringWriter sw = new StringWriter();
    Console.SetOut(sw);
    try { foreach (string line in lines) { Commands.Run(line); } }
    finally { Console.SetOut(old); }
    return sw.ToString();
  }

  [Fact]
  public void BehaviorDesignerTasksTickOnALiveCreature()
  {
    js5Root js = StartWithOneCreature();
    InitProbe init = new InitProbe { _root = js };
    RagdollProbe ragdoll = new RagdollProbe { _root = js };
    BehaviorTree tree = js.gameObject.AddComponent<BehaviorTree>();
    tree.AddTask(init);
    tree.AddTask(ragdoll);
    // One 0.1 s step is enough for the tree to tick both tasks; on a standing creature both report
    // Failure.
    Commands.Run("wait 0.1");
    Assert.Equal(TaskStatus.Failure, init.Last);
    Assert.Equal(TaskStatus.Failure, ragdoll.Last);

    // Forcing a ragdoll makes the ragdoll check succeed on its next tick. After 4 s the creature
    // has recovered, and the check falls back to Failure.
    js._Ghost.Ragdoll(true);
    Commands.Run("wait 0.1");
    Assert.Equal(TaskStatus.Success, ragdoll.Last);
    Commands.Run("wait 4");
    Assert.False(js._Ghost.IsRagdoll());
    Assert.Equal(TaskStatus.Failure, ragdoll.Last);

    // At first the creature is busy with the ball and not moving, so reaching the Moving state
    // within 0.5 s can only come from the added random walk task. The walk also keeps the move
    // marker changing over the following 0.1 s.
    Assert.NotEqual("rig|Moving", js._Anim.GetCurrentStateName());   // playing with the ball
    tree.AddTask(new js5BhDRandomWalk { _root = js });
    Commands.Run("wait 0.5");
    Assert.Equal("rig|Moving", js._Anim.GetCurrentStateName());
    Vector3 target = js._Think.moveMarker.transform.position;
    Commands.Run("wait 0.1");
    Assert.NotEqual(target, js._Think.moveMarker.transform.position);
  }

  [Fact]
  public void DebugCheckersLogAndAddAndTheSoundTestKeysPlayOnEverySound()
  {
    js5Root js = StartWithOneCreature();
    js.transform.Find("body").gameObject.AddComponent<VertexChecker>();
    GameObject ball = GameObject.FindGameObjectsWithTag("TOY").Single();
    ball.AddComponent<RenderChecker>();
    string log = Output("wait 1");
    // Six tagged lines are expected: four about the body renderer and two about player settings,
    // as the asserts below list.
    Assert.Equal(6, log.Split('\n').Count(l => l.StartsWith("[VertexChecker]")));
    Assert.Contains("[VertexChecker](body) Vertex num=36", log);
    Assert.Contains("[VertexChecker](body) Quality=Auto", log);
    Assert.Contains("[VertexChecker](body) MotionVectors=True", log);
    Assert.Contains("[VertexChecker](body) SortingOrder=0", log);
    Assert.Contains("[VertexChecker](PlayerSettings) BlendWeights=FourBones", log);
    Assert.Contains("[VertexChecker](PlayerSettings) QualityLevel=", log);
    // A RenderChecker on the ball adds three TestClass components within the one second waited.
    Assert.Equal(3, ball.GetComponents<MonoBehaviour>().Count(c => c.GetType().Name == "TestClass"));

    // The names of all active objects with a js5Sound are gathered, and the creature clone must be
    // among them.
    string[] sounds = EngineLoop.SceneObjects.Where(g => g.activeInHierarchy && g.GetComponent<js5Sound>() != null).Select(g => g.name).ToArray();
    Assert.Contains("JS(Clone)", sounds);
    string nine = Output("sound on", "press 9", "sound off");
    foreach (string name in sounds) {
      // Key 9 must make every such sound play one of these three clips.
      Assert.Matches("\\[sound\\] " + Regex.Escape(name) + ": (SE00_step|SE05_gepu|SE17_ベリッ) ", nine);
    }
    string zero = Output("sound on", "press 0", "sound off");
    // Eight characters are cut from the start of each line to drop the "[sound] " prefix. Sorting
    // both sides then checks that key 0 played SE21 once on each sound and on nothing else.
    Assert.Equal(sounds.OrderBy(n => n), zero.Split('\n').Where(l => l.Contains(": SE21_スリッ ")).Select(l => l.Substring(8, l.IndexOf(": ") - 8)).OrderBy(n => n));
  }

  [Fact]
  public void InfoPanelShowsItsQueueInTurnAndKeyHintsFollowTheKeyMap()
  {
    StartWithOneCreature();
    // Holding D for 1 s shows the first special menu entry, and 1.5 s of W switches the hint to
    // the order entry.
    Commands.Run("hold D");
    Commands.Run("wait 1");
    Assert.Contains("[text] SpecialMenuText: [1] 便所へ行く", Commands.Show());
    Commands.Run("release D");
    Commands.Run("hold W");
    Commands.Run("wait 1.5");
    Commands.Run("release W");
    string shown = Commands.Show();
    Assert.DoesNotContain("便所へ行く", shown);
    Assert.Contains("[text] SpecialMenuText: [1] 仔実装を注文する", shown);

    Commands.Run("press 1");   // the order: a message whose callback starts the delivery
    // A second message without a callback is queued behind the order's message.
    GameObject.Find("GameWorld").GetComponent<js5World>().PrintInfo("no callback");
    Assert.Contains("[text] SpecialMenuText: ただいま配送中です", Commands.Show());
    List<string> seen = new List<string>();
    int boxAt = -1, firstAt = -1;
    // The loop polls 100 steps of 0.1 s, about 10 s. It records each InfoText value when it
    // changes, the first step any message showed and the first step the box appeared.
    for (int i = 0; i < 100; i++) {
      Commands.Run("wait 0.1");
      shown = Commands.Show();
      Match info = Regex.Match(shown, "\\[text\\] InfoText: (.*)");
      if (info.Success && (seen.Count == 0 || seen[seen.Count - 1] != info.Groups[1].Value)) { seen.Add(info.Groups[1].Value); }
      if (firstAt < 0 && seen.Count > 0) { firstAt = i; }
      if (boxAt < 0 && shown.Contains("[JSBOX]")) { boxAt = i; }
    }
    Assert.Equal(new[] { "仔実装を注文しました", "no callback" }, seen);
    Assert.InRange(boxAt - firstAt, 30, 56);   // 3 to 5 s after the first message is fully in
    // Once the delivery is done, the special menu hint is gone.
    Assert.DoesNotContain("SpecialMenuText", Commands.Show());
  }
}
