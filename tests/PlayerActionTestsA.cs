/*
 * Drives the player's targeting, lock-on, zoom, kick, call, pick-up and lift through the host's
 * scene with text commands, then checks the world, creature and input state they leave. Most
 * action tests start from NewGame, which builds the scene with a fixed seed and leaves the
 * creature out of reach, and CallOver, which brings it to stand in front of the player. The
 * helpers look objects up afresh on each access, so they follow whatever scene the last
 * Scene.Build made. The last four tests call the key map, the hang-target mover and the attack
 * code directly to pin down the rules the actions depend on.
 */
using System.Linq;
using System.Reflection;
using JS5Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs J10 to J16 (targeting, lock-on, zoom, kick, call, pick up, lift) driven through the host's
// scene, and the rules they rest on.
[Collection("engine")]
public class PlayerActionTestsA
{
  static js5World World { get { return GameObject.Find("GameWorld").GetComponent<js5World>(); } }
  static js5PlayerInput KeyInput { get { return GameObject.Find("GameWorld").GetComponent<js5PlayerInput>(); } }
  static js5HangTargetMover Mover { get { return GameObject.Find("HangTargetMover").GetComponent<js5HangTargetMover>(); } }
  /// <summary>
  /// Single throws if the scene holds no creature or more than one, so every test that uses JS
  /// needs exactly one.
  /// </summary>
  static js5Root JS { get { return EngineLoop.SceneObjects.Select(g => g.GetComponent<js5Root>()).Single(r => r != null); } }

  /// <summary>
  /// Reads a private instance field by reflection; a misspelt name gives a null FieldInfo and so a
  /// NullReferenceException.
  /// </summary>
  static object Field(object target, string name)
  {
    return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
  }

  /// <summary>
  /// World position of the named bone on the creature's _Ghostbone rig, used to see where the body
  /// really hangs or lies.
  /// </summary>
  static Vector3 Ghost(string bone) { return JS._Ghostbone.GetBone(bone).go.transform.position; }

  // A new game with one creature; it is still 2 m or more away, so nothing is targeted.
  static void NewGame()
  {
    Scene.Build();
    // A fixed seed gives the same start every run, so the distances the tests rely on repeat.
    Commands.Run("seed 5");
    Commands.Run("click Start");
    Commands.Run("wait 2");
    JS._Live.Happy = 50f;   // any type answers a call then
    // A short step back with S keeps the creature outside the targeting distance before the test
    // begins.
    Commands.Run("hold S");
    Commands.Run("wait 0.3");
    Commands.Run("release S");
  }

  // Calls the creature, which comes to stand 1 m in front of the player.
  static void CallOver()
  {
    Commands.Run("press C");
    // Five seconds covers the walk over; J14 already finds the creature close after two.
    Commands.Run("wait 5");
  }

  [Fact]
  public void J10_ACreatureInFrontGetsTheArrowAndBecomesTheCurrentOne()
  {
    NewGame();
    // Before the call nothing is current; after it the creature is both the current GameObject and
    // the current root.
    Assert.Null(World.GetCurrentJSGo());
    CallOver();
    Assert.Same(JS.gameObject, World.GetCurrentJSGo());
    Assert.Same(JS, World.GetCurrentJSRoot());
    // The arrow is a spawned clone whose _TargetObject points at the current creature; an enabled
    // renderer means it is drawn.
    GameObject arrow = GameObject.Find("ArrowCursor(Clone)");
    Assert.Same(JS.gameObject, arrow.GetComponent<ArrowCursor>()._TargetObject);
    Assert.True(arrow.GetComponentInChildren<Renderer>().enabled);

    // At two degrees a look unit, 90 units turn the view 180 degrees, so the creature ends up
    // behind the player.
    Commands.Run("look 90 0");                           // turns away: no target, no arrow
    Commands.Run("wait 0.5");
    Assert.Null(World.GetCurrentJSGo());
    Assert.False(arrow.GetComponentInChildren<Renderer>().enabled);
  }

  [Fact]
  public void J11_TabLocksOnAndTurnsTheViewThenLetsGo()
  {
    NewGame();
    CallOver();
    // Tab locks onto the current creature; after a second the camera has turned to look down at
    // it.
    Commands.Run("press Tab");
    Commands.Run("wait 1");
    Assert.Same(JS.gameObject, World.LockonTargetJS);
    Assert.True(GameObject.Find("LockonText") != null);
    // localEulerAngles.x lies in 0..360 and grows when looking down, so a view tilted upward would
    // read near 360 and fail the range.
    float pitch = Camera.main.transform.localEulerAngles.x;
    Assert.InRange(pitch, 20f, 89f);   // looking down at it

    // The second Tab releases at once, with no wait; GameObject.Find sees only active objects, so
    // the lock-on text is gone or deactivated.
    Commands.Run("press Tab");
    Assert.Null(World.LockonTargetJS);
    Assert.True(GameObject.Find("LockonText") == null);
  }

  [Fact]
  public void J12_TheWheelZoomsBetween25AndTargetFOV()
  {
    // No seed or creature is needed, as the zoom depends only on the camera.
    Scene.Build();
    Commands.Run("click Start");
    Commands.Run("wait 1");
    Commands.Run("wheel 0.5");
    // Half a wheel unit takes 10 degrees off the starting 60, which is 20 degrees a unit.
    Assert.Equal(50f, Camera.main.fieldOfView, 3);
    Commands.Run("wheel 5");
    // Five units would reach -40 degrees, so the value stops at the 25 lower bound; -5 units
    // likewise stop at 60, the upper bound.
    Assert.Equal(25f, Camera.main.fieldOfView);
    Commands.Run("wheel -5");
    Assert.Equal(60f, Camera.main.fieldOfView);
  }

  [Fact]
  public void J13_KickAndRightButtonRagdollTheCreatureAndCount()
  {
    NewGame();
    CallOver();
    Commands.Run("hold W");
    Commands.Run("wait 0.3");
    Commands.Run("release W");
    // HitPoints is read after the step forward, so only the kick's loss is measured.
    float hp = JS._Live.HitPoints;
    Commands.Run("press K");
    Commands.Run("wait 0.2");
    Assert.True(JS._Ghost.IsRagdoll());
    // The expected loss is 3·√2 ≈ 4.24 HP, compared to one decimal place.
    Assert.Equal(hp - 3f * Mathf.Sqrt(2f), JS._Live.HitPoints, 1);
    Assert.Equal(1, World.GR_KickCnt);
    Commands.Run("wait 1");
    Vector3 hips = Ghost("hips");
    // After a second in the air the hips must still lie within 3 m either way on z.
    Assert.InRange(hips.z, -3f, 3f);   // still in the room

    // The right mouse button counts as a second kick, raising GR_KickCnt to 2 while the creature
    // is still a ragdoll.
    Commands.Run("mouse right down");
    Commands.Run("wait 0.1");
    Commands.Run("mouse right up");
    Assert.Equal(2, World.GR_KickCnt);
  }

  [Fact]
  public void J14_CallBringsTheCreatureToLookAtThePlayerAndASecondCallWithin5sIsRefused()
  {
    NewGame();
    Commands.Run("press C");
    Commands.Run("wait 2");
    // CallJS holds the time before which a new call is refused; two seconds after the press, 3 to
    // 5 s must still remain.
    float until = World.CallJS;
    Assert.InRange(until - Time.time, 3f, 5f);
    Commands.Run("press C");
    Commands.Run("wait 2");
    // The second press inside that window leaves CallJS exactly as it was.
    Assert.Equal(until, World.CallJS);

    Vector3 player = World.GetPlayer().transform.position, js = JS.transform.position;
    // Distance is measured on the ground plane only (x and z), so the height of the two pivots
    // does not count.
    Assert.InRange(new Vector2(js.x - player.x, js.z - player.z).magnitude, 0.5f, 1.3f);
    // The head-look component's private _TargetTransform must be the player's eye transform
    // itself.
    Assert.Same(World.GetPlayerEye().transform, Field(JS._HLC, "_TargetTransform"));
  }

  [Fact]
  public void J15_EChoosesThePartThenPicksUpByItAndLetsFall()
  {
    NewGame();
    Commands.Run("hold E");                            // nothing targeted: the part menu
    Commands.Run("wait 0.1");
    Assert.True(GameObject.Find("Pie") != null);
    // Five steps of one unit each way turn the view 10 degrees up and 10 right in all.
    for (int i = 0; i < 5; i++) { Commands.Run("look 1 1"); }   // up and right: an ear
    Commands.Run("release E");
    Commands.Run("wait 0.1");
    Assert.True(GameObject.Find("Pie") == null);
    // Releasing E closes the pie, and the first selected icon then shows the sprite PartMenu2.
    Assert.Equal("PartMenu2", GameObject.Find("SelectedIcon0").GetComponent<Image>().sprite.name);

    CallOver();
    // With a part chosen and the creature current, a plain press of E picks it up by that part.
    Commands.Run("press E");
    Commands.Run("wait 1.5");
    Assert.Same(JS, World.HandedJS);
    Assert.Equal(1, World.GR_PickupCnt);
    // The left ear's picker bone must sit within 10 cm of the mover, so the body hangs from that
    // point.
    Assert.True((Ghost("EarPickerL") - Mover.transform.position).magnitude < 0.1f);
    Assert.InRange(Ghost("hips").y, 0.6f, 1.3f);       // the whole body hangs from the ear

    // A second E lets go, and the hips fall back near the floor.
    Commands.Run("press E");
    Commands.Run("wait 1");
    Assert.Null(World.HandedJS);
    Assert.InRange(Ghost("hips").y, -0.1f, 0.3f);
  }

  [Fact]
  public void J16_QLiftsWithTheLiftMenuAndPutsDown()
  {
    NewGame();
    CallOver();
    Commands.Run("press Q");
    Commands.Run("wait 1.5");
    Assert.Same(JS, World.HandedJS);
    Assert.InRange(Ghost("hips").y, 0.6f, 1.3f);
    Assert.Contains("[Q]仔実装を離す", Commands.Show());
    // The lift menu slides in to x 500 while a creature is held and back to 770 after it is put
    // down.
    Assert.Equal(500f, ((RectTransform)GameObject.Find("LiftMenu").transform).anchoredPosition.x, 1);

    Commands.Run("press Q");
    Commands.Run("wait 1");
    Assert.Null(World.HandedJS);
    Assert.Equal(770f, ((RectTransform)GameObject.Find("LiftMenu").transform).anchoredPosition.x, 1);
    // No key is left as a primary key once the creature is down, so every other key answers again.
    Assert.Empty((System.Collections.Generic.List<KeyCode>)Field(KeyInput, "_PrimaryKeyCode"));
    // Three more seconds let the dropped creature get up out of ragdoll.
    Commands.Run("wait 3");
    Assert.False(JS._Ghost.IsRagdoll());                 // back on its feet
  }

  [Fact]
  public void J16_LookingDownPutsTheLiftedCreatureDownStandingAndSmiling()
  {
    NewGame();
    CallOver();
    Commands.Run("wait 1");
    Commands.Run("press Q");
    Commands.Run("wait 1.5");
    Assert.Same(JS, World.HandedJS);
    Commands.Run("look 0 -45");                          // straight down: the hand comes within 0.5 m of the floor
    Commands.Run("wait 1");
    // Near the floor the creature is set down standing rather than dropped, so IsRagdollSwitch
    // stays false and its face is set to the 笑顔中 preset.
    Commands.Run("press Q");
    Assert.Null(World.HandedJS);
    Assert.False(JS._Ghost.IsRagdollSwitch());          // set on its feet, no fall
    Assert.Equal(js5Face.JsFacePreset.笑顔中, JS._Face.CurrentFaceType.preset);
  }

  // ---- the rules ----

  [Fact]
  public void PrimaryKeysShutOutOtherKeysButNotFreeOnes()
  {
    Scene.Build();
    js5PlayerInput input = KeyInput;
    string hits = "";
    // Notes only key-down events, in order, each followed by a space.
    UnityEngine.Events.UnityAction<js5PlayerInput.KeyType, KeyCode, js5PlayerInput> act =
      (type, key, i) => { if (type == js5PlayerInput.KeyType.down) hits += key + " "; };
    Assert.True(input.AddKeyDownMap(KeyCode.U, act));
    Assert.True(input.AddKeyDownMap(KeyCode.Y, act));
    Assert.True(input.AddKeyDownMap(KeyCode.I, act, "[I] free"));
    // Adding a key again with the same action succeeds, while a different action for a taken key
    // is refused.
    Assert.True(input.AddKeyDownMap(KeyCode.U, act));                // the same action again
    Assert.False(input.AddKeyDownMap(KeyCode.U, (t, k, i) => { }));  // another action: refused
    // A key with no mapping cannot become primary, so nothing is shut out before U is set.
    input.SetPrimaryKeyCode(KeyCode.O);                                // not registered: ignored
    EngineLoop.Step();

    input.SetPrimaryKeyCode(KeyCode.U);
    foreach (string k in new[] { "Y", "I", "U" }) { Commands.Run("press " + k); }
    Assert.Equal("I U ", hits);
    input.UnsetPrimaryKeyCode(KeyCode.U);
    Commands.Run("press Y");
    // Once U is unset, Y answers again.
    Assert.Equal("I U Y ", hits);
  }

  // A handler that drops its own key leaves it dropped; one that drops a later key of the same
  // frame's loop does not stop the keys after it.
  [Fact]
  public void AKeyDroppedByAHandlerStaysDroppedAndTheOtherKeysStillRun()
  {
    Scene.Build();
    js5PlayerInput input = KeyInput;
    string hits = "";
    UnityEngine.Events.UnityAction<js5PlayerInput.KeyType, KeyCode, js5PlayerInput> note =
      (type, key, i) => { if (type == js5PlayerInput.KeyType.down) hits += key + " "; };
    // Drops its own key and J, which comes after it in the same frame's loop.
    UnityEngine.Events.UnityAction<js5PlayerInput.KeyType, KeyCode, js5PlayerInput> once = null;
    // On its key-down it deletes its own U mapping and J's mapping while the dispatch loop is
    // running.
    once = (type, key, i) => { if (type == js5PlayerInput.KeyType.down) { i.DelKeyDownMap(key, once); i.DelKeyDownMap(KeyCode.J, note); } };
    Assert.True(input.AddKeyDownMap(KeyCode.U, once));
    Assert.True(input.AddKeyDownMap(KeyCode.J, note));
    Assert.True(input.AddKeyDownMap(KeyCode.L, note));
    EngineLoop.Step();

    // U and L are held for one frame; J is never pressed, so its removal shows only in the map.
    Input.SetKey(KeyCode.U, true);
    Input.SetKey(KeyCode.L, true);
    EngineLoop.Step();
    Input.SetKey(KeyCode.U, false);
    Input.SetKey(KeyCode.L, false);
    EngineLoop.Step();
    // Only L was noted: U's handler notes nothing, and the loop still reached L after the maps
    // changed mid-loop.
    Assert.Equal("L ", hits);
    // U's mapping is empty now, so an action that differs from the deleted one is accepted.
    Assert.True(input.AddKeyDownMap(KeyCode.U, note));   // free again
  }

  [Fact]
  public void TheMoverRunsOneMoveAtATime()
  {
    Scene.Build();
    js5HangTargetMover mover = Mover;
    GameObject a = new GameObject("A"), b = new GameObject("B");
    // A is half a metre in front of the mover's start; B stays at the origin.
    a.transform.position = mover.transform.position + new Vector3(0f, 0f, 0.5f);
    int arrived = 0;
    System.Func<bool> act = () => { arrived++; return true; };
    // A null target is refused, A is accepted, and B is refused while that move runs.
    Assert.False(mover.MoveToTarget(null, Quaternion.identity, 0.3f, 0f, true, 0f, 0.5f, act));
    Assert.True(mover.MoveToTarget(a, Quaternion.identity, 0.3f, 0f, true, 0f, 0.5f, act));
    Assert.False(mover.MoveToTarget(b, Quaternion.identity, 0.3f, 0f, true, 0f, 0.5f, act));
    Commands.Run("wait 0.5");
    // The arrival action runs once after 0.5 s; after another 0.5 s the mover is home again and
    // takes the next move.
    Assert.Equal(1, arrived);
    Commands.Run("wait 0.5");                           // back home: the next move is taken
    Assert.True(mover.MoveToTarget(b, Quaternion.identity, 0.3f, 0f, true, 0f, 0.5f, act));
  }

  [Fact]
  public void AttackCostsHPByTheForceAndAddsTiredAndDanger()
  {
    Scene.Build();
    Commands.Run("click Start");
    Commands.Run("wait 2");
    js5LiveMgr live = JS._Live;
    // Known starting values make the changes exact.
    live.HitPoints = 100f;
    live.Tired = 20f;
    live.Danger = 0f;
    // The force (3, 4, 0) has magnitude 5: HP goes 100→95, Tired 20→30 (twice the magnitude), and
    // Danger 0→7, the third argument.
    JS._Ghost.AttackJS("hips", new Vector3(3f, 4f, 0f), 7f);
    Assert.True(JS._Ghost.IsRagdoll());
    Assert.Equal(95f, live.HitPoints, 3);
    Assert.Equal(30f, live.Tired, 3);
    Assert.Equal(7f, live.Danger, 3);
  }
}
