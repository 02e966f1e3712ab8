/*
 * Checks the JS's own behaviour by building a fresh seeded game, overwriting live values directly
 * and then running frames. Quiet stops the current routine and warps a JS to a known spot with a
 * chosen Danger, so each check starts from a fixed state. RunUntil steps one frame at a time up to
 * a time limit, and Heard captures what the sound output prints. Assertions read think modes,
 * animator states, blend-shape weights, materials, tags and, through reflection, private lists of
 * js5World.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JS5Host;
using UnityEngine;
using Xunit;

// The JS's own life (J31-J38): thinking, needs, face, fear, appeals, eating, sleep and pooping,
// run by themselves in a room set up through the host.
[Collection("engine")]
public class LifeTestsA
{
  /// <summary>
  /// A fixed point standing in for the player's feet at the start; FromPlayer measures distance
  /// from it, not from the live player.
  /// </summary>
  static readonly Vector3 PlayerFeet = new Vector3(0f, 0f, -2f);

  // A new game with n JS, two seconds in, by JSID.
  static js5Root[] NewGame(int n, int seed = 1)
  {
    // CreateDirectory comes first because File.Delete throws when the directory is missing, though
    // not when the file is.
    Directory.CreateDirectory("SaveData");
    File.Delete("SaveData/im_sys.js5");
    File.Delete("SaveData/im_save.js5");
    Scene.Build();
    Commands.Run("seed " + seed);
    // StartNum counts from zero, so n creatures is entry n - 1.
    Commands.Run("select StartNum " + (n - 1));
    Commands.Run("click Start");
    Commands.Run("wait 2");
    // Sorted by JSID, so index i holds JSID i + 1, which J31 relies on.
    return EngineLoop.SceneObjects.Select(g => g.GetComponent<js5Root>()).Where(r => r != null).OrderBy(r => r._Live.JSID).ToArray();
  }

  static void NoToy()
  {
    // Toys are removed so that play is never the chosen need; Unity's Destroy takes effect at the
    // end of the frame, so they are gone only after the next step.
    foreach (GameObject toy in GameObject.FindGameObjectsWithTag("TOY")) { UnityEngine.Object.Destroy(toy); }
  }

  // Stops what it is doing and puts it there; at middle Danger away from the player it neither
  // flees nor greets.
  static void Quiet(js5Root r, float x, float z, float danger = 30f)
  {
    // Ends whatever routine is running before the warp, so an earlier plan does not pull the JS
    // back.
    r.StopCo(r.IsRunningCoID());
    r._Agent.Warp(new Vector3(x, 0f, z));
    r._Live.Danger = danger;
  }

  static bool RunUntil(Func<bool> done, float seconds)
  {
    // Sixty steps per second, with done() checked before each step. The final call also counts a
    // condition met on the last step; RunUntil(f, 0.5f) allows 30 steps.
    for (int i = 0; i < seconds * 60f && !done(); i++) { EngineLoop.Step(); }
    return done();
  }

  // What `sound on` prints while the action runs.
  static string Heard(Action run)
  {
    TextWriter old = Console.Out;
    StringWriter sw = new StringWriter();
    Console.SetOut(sw);
    Commands.Run("sound on");
    // The finally block switches sound off and restores the console even if the action throws.
    try { run(); } finally { Commands.Run("sound off"); Console.SetOut(old); }
    return sw.ToString();
  }

  static float FromPlayer(js5Root r)
  {
    // Only x and z count, so height plays no part.
    Vector3 d = r.transform.position - PlayerFeet;
    return new Vector2(d.x, d.z).magnitude;
  }

  static float Morph(js5Root r, string shape)
  {
    SkinnedMeshRenderer body = r.transform.Find("body").GetComponent<SkinnedMeshRenderer>();
    // Reads a blend-shape weight by shape name from the body mesh.
    return body.GetBlendShapeWeight(body.sharedMesh.GetBlendShapeIndex(shape));
  }

  static GameObject Food(float x, float z)
  {
    // Placed 0.01 above the floor, so it counts as food on the ground once it has landed.
    return UnityEngine.Object.Instantiate(Prefabs.Foods[0], new Vector3(x, 0.01f, z), Quaternion.identity);
  }

  [Fact]
  public void J31_CreaturesRegisterThinkOnAlternateFramesWanderPoseAndSpeak()
  {
    js5Root[] js = NewGame(2);
    Assert.Equal(new[] { 1, 2 }, js.Select(r => r._Live.JSID));
    Assert.Equal(2, GameObject.Find("GameWorld").GetComponent<js5World>().GetJSNum());

    // The same wish set on the same frame is acted on one frame apart.
    NoToy();
    Quiet(js[0], -2.5f, 2.5f);
    Quiet(js[1], 2.5f, 2.5f);
    foreach (js5Root r in js) { r._Live.Tired = 100f; }
    // Both get the same wish on the same frame, yet after one step exactly one is asleep, and
    // after the next step both are.
    EngineLoop.Step();
    Assert.Single(js, r => r._Think.Mode == js5Think.ThinkMode.atSleep);
    EngineLoop.Step();
    Assert.All(js, r => Assert.Equal(js5Think.ThinkMode.atSleep, r._Think.Mode));

    foreach (js5Root r in js) { r._Live.Tired = 0f; Quiet(r, r.transform.position.x, r.transform.position.z); }
    var seen = new HashSet<js5Think.ThinkMode>();
    Vector3[] from = js.Select(r => r.transform.position).ToArray();
    // The condition always returns false, so the loop runs the full 20 s (1200 steps) while
    // recording every think mode seen.
    string heard = Heard(() => RunUntil(() => { foreach (js5Root r in js) { seen.Add(r._Think.Mode); } return false; }, 20f));
    Assert.Contains(js5Think.ThinkMode.Walking, seen);
    Assert.Contains(js5Think.ThinkMode.Posing, seen);
    // from is indexed by JSID - 1, which matches the order NewGame returns.
    Assert.All(js, r => Assert.NotEqual(from[r._Live.JSID - 1], r.transform.position));
    string[] voices = { "C04_茶亜qu", "TCA06_手っ茶ー", "TCU02_テチュr_短", "TCH05_手ちっ", "TCU08_テ注q", "TCU09_テ注ー", "TCU10_テ注ーq",
      "TE08_手ーd", "TH02_テ火q", "TH03_テ火ーq", "TES01_てすっ", "TCA07_手っ茶ーq", "TE01_テ" };
    // The trailing space makes the match cover the whole voice name as printed.
    Assert.Contains(voices, v => heard.Contains("JS(Clone): " + v + " "));
  }

  // A voice the object has no clip for plays nothing, and a loop goes on to its next voice.
  [Fact]
  public void AVoiceWithNoClipIsSkippedAndTheLoopGoesOn()
  {
    NewGame(1);
    // A bare object given a js5Sound and only the C01 clip.
    js5Sound radio = new GameObject("Radio").AddComponent<js5Sound>();
    radio.AddVoiceClip("C01", AudioClip.Create("C01_ちゃっr", 4410, 1, 44100, false));
    EngineLoop.Step();
    // Playing C02, which has no clip, still returns 0.1.
    Assert.Equal(0.1f, radio.PlayVoice(js5SndMap.VoiceMap.C02_茶q));
    string heard = Heard(() => {
      // The loop lists C02 before C01, so hearing C01 shows that the missing clip was passed over.
      radio.PlayVoiceLoopMust(1, new[] { js5SndMap.VoiceMap.C02_茶q, js5SndMap.VoiceMap.C01_ちゃっr }, null, new float[2]);
      EngineLoop.Run(1f);
    });
    Assert.Contains("Radio: C01_ちゃっr", heard);
  }

  static void Near(float expected, float actual, float tolerance = 0.002f)
  {
    // Both bounds are inclusive.
    Assert.InRange(actual, expected - tolerance, expected + tolerance);
  }

  // UpdateParams: per second, Lerp(start, end, personality) by type, Happy at half that and Tired
  // at |Happy - 100| / 200 of it; asleep, HP falls at a tenth and Tired not at all.
  [Fact]
  public void J32_NeedsChangeEachSecondByTypeAndPersonalityWithinLimits()
  {
    js5Root[] js = NewGame(3);
    NoToy();
    // The order of the types matches the rows of rates.
    js5LiveMgr.JSBehavType[] types = { js5LiveMgr.JSBehavType.優良, js5LiveMgr.JSBehavType.弱弱, js5LiveMgr.JSBehavType.糞蟲 };
    // Row i belongs to types[i]; columns 2k and 2k + 1 are the start and end for quantity k in the
    // order given below.
    float[,] rates = {
      // Danger, Happy, HP, Tired, tank: start and end of each
      { 0.2f, 0.4f, 0.1f, 0.25f, 0.05f, 0.15f, 0.5f, 1.5f, 0.8f, 1f },
      { 0.01f, 0.02f, 0.6f, 2f, 0.15f, 0.25f, 2.5f, 3.5f, 0.5f, 0.8f },
      { 0.05f, 0.1f, 0.26f, 0.5f, 0.05f, 0.15f, 0.1f, 0.5f, 1.5f, 2f } };
    for (int i = 0; i < 3; i++) {
      Quiet(js[i], -2.5f + 2.5f * i, 2.5f);
      js5LiveMgr l = js[i]._Live;
      l.JSBEhav = types[i];
      // Known starting values; Danger stays at 30, as set by Quiet.
      l.HitPoints = 100f;
      l.Happy = 0f;
      l.Tired = 50f;
      l.UnkoTankValue = 10f;
    }
    EngineLoop.Run(1f);
    for (int i = 0; i < 3; i++) {
      js5LiveMgr l = js[i]._Live;
      // rate(k) is Lerp(start, end, PersonalityValue). For the 優良 row at personality 0.5, Danger
      // falls by 0.3 and the tank rises by 0.9.
      Func<int, float> rate = k => Mathf.Lerp(rates[i, 2 * k], rates[i, 2 * k + 1], l.PersonalityValue);
      Near(30f - rate(0), l.Danger);
      // Starting from 0, Happy falls by half its rate.
      Near(-0.5f * rate(1), l.Happy);
      Near(100f - rate(2), l.HitPoints);
      // The Tired gain scales with (100 - Happy / 2) / 200, about 0.5 here because Happy stays
      // near zero. The tolerance is wider because the factor uses the Happy value after the
      // second.
      Near(50f + rate(3) * (100f - l.Happy / 2f) / 200f, l.Tired, 0.01f);
      Near(10f + rate(4), l.UnkoTankValue);
    }

    // Asleep, and at the floors of Danger and Happy.
    foreach (js5Root r in js) { r._Live.LiveStatValue = js5LiveMgr.LiveStat.sleep; r._Live.Danger = 0f; r._Live.Happy = -100f; }
    // A snapshot before the asleep second.
    float[] hp = js.Select(r => r._Live.HitPoints).ToArray(), tired = js.Select(r => r._Live.Tired).ToArray();
    EngineLoop.Run(1f);
    for (int i = 0; i < 3; i++) {
      js5LiveMgr l = js[i]._Live;
      // Asleep, HP falls at a tenth of its rate, Tired does not change, and Danger at 0 and Happy
      // at -100 stay where they are.
      Near(hp[i] - 0.1f * Mathf.Lerp(rates[i, 4], rates[i, 5], l.PersonalityValue), l.HitPoints);
      Assert.Equal(tired[i], l.Tired);
      Assert.Equal(0f, l.Danger);
      Assert.Equal(-100f, l.Happy);
    }
  }

  [Fact]
  public void J33_FaceFollowsHitPointsAndHappiness()
  {
    js5Root r = NewGame(1).Single();
    NoToy();
    Quiet(r, 2f, 2f);
    r._Live.HitPoints = 190f;
    r._Live.Happy = 70f;
    // High HP and Happy lead to this preset within 8 s; the half second that follows lets the
    // morphs reach their weights.
    Assert.True(RunUntil(() => r._Face.CurrentFaceType.preset == js5Face.JsFacePreset.笑顔大, 8f));
    EngineLoop.Run(0.5f);
    Assert.Equal(100f, Morph(r, "eye_Wink.L"));
    Assert.Equal(100f, Morph(r, "eye_Wink.R"));
    // Precision 3 allows for rounding in the blended mouth weight.
    Assert.Equal(80f, Morph(r, "mo_up_Open"), 3);
    Assert.True(r.transform.Find("hoho").gameObject.activeSelf);    // blushing at the top band

    // Low HP and Happy lead to the crying preset, with the blush off and a tear texture on the
    // face material.
    r._Live.HitPoints = 50f;
    r._Live.Happy = -80f;
    Assert.True(RunUntil(() => r._Face.CurrentFaceType.preset == js5Face.JsFacePreset.泣き, 8f));
    EngineLoop.Run(0.5f);
    Assert.Equal(0f, Morph(r, "eye_Wink.L"));
    Assert.Equal(100f, Morph(r, "eye_Sad"));
    Assert.False(r.transform.Find("hoho").gameObject.activeSelf);
    // Matched by prefix, because Unity names instanced materials with an added suffix.
    Material face = r.transform.Find("body").GetComponent<SkinnedMeshRenderer>().materials.First(m => m.name.StartsWith("tex_face2"));
    Assert.Equal("namida", face.GetTexture("_BlendTex01").name);    // tears
  }

  [Fact]
  public void J34_FrightenedCreatureFleesFromTheNearPlayer()
  {
    js5Root r = NewGame(1).Single();
    // At (0, -1.2), 0.8 m from the player's feet, with Danger 60.
    Quiet(r, 0f, -1.2f, 60f);
    string heard = Heard(() => {
      // Within 30 steps it must switch to danger mode, then run for four seconds.
      Assert.True(RunUntil(() => r._Think.Mode == js5Think.ThinkMode.danger, 0.5f));
      EngineLoop.Run(4f);
    });
    Assert.True(FromPlayer(r) > 3f, "only " + FromPlayer(r) + " m away");
    // Exactly one printed line carries this cry, so it is not repeated while the JS flees.
    Assert.Single(heard.Split('\n'), l => l.Contains("HY08_チャーーーq"));
  }

  [Fact]
  public void J35_HungryOrFriendlyCreatureWalksUpToThePlayerAndAppeals()
  {
    js5Root r = NewGame(1).Single();
    NoToy();
    // Danger 0 keeps it from fleeing, and HP 30 makes it hungry.
    Quiet(r, 2f, 2f, 0f);
    r._Live.HitPoints = 30f;
    // The appeal counts only when the loveApp mode plays one of its two appeal animations.
    Assert.True(RunUntil(() => r._Think.Mode == js5Think.ThinkMode.loveApp && (r._Anim.GetCurrentStateName() == "rig|Kaechitee" || r._Anim.GetCurrentStateName() == "rig|NakiStand"), 20f));
    Assert.True(FromPlayer(r) < 2.5f, "still " + FromPlayer(r) + " m away");
    Assert.Contains(r._Face.CurrentFaceType.preset, new[] { js5Face.JsFacePreset.苦痛小, js5Face.JsFacePreset.泣き });

    // Fed up, a 弱弱 greets instead.
    r._Live.JSBEhav = js5LiveMgr.JSBehavType.弱弱;
    // Full HP removes hunger, so the appeal that follows comes from friendliness.
    r._Live.HitPoints = 100f;
    Quiet(r, 2f, 2f, 0f);
    Assert.True(RunUntil(() => r._Think.Mode == js5Think.ThinkMode.loveApp && (r._Anim.GetCurrentStateName() == "rig|Techu003" || r._Anim.GetCurrentStateName() == "rig|Ojigi"), 20f));
    Assert.True(FromPlayer(r) < 2.5f, "still " + FromPlayer(r) + " m away");
  }

  [Fact]
  public void J36_HungryCreatureBegsForTheHeldFoodAndEatsItOnceDropped()
  {
    js5Root r = NewGame(1).Single();
    NoToy();
    // Right by the player with Danger 0, and at HP 50 it wants food.
    Quiet(r, 0f, -1f, 0f);
    r._Live.HitPoints = 50f;
    Commands.Run("hold F");
    Commands.Run("wait 0.1");
    for (int i = 0; i < 5; i++) { Commands.Run("look 0 1"); }    // the food slot, one piece
    Commands.Run("release F");
    Commands.Run("wait 0.2");
    // Exactly one piece is held.
    GameObject food = GameObject.FindGameObjectsWithTag("FOOD").Single();
    // While the food is still held, it chases it and plays the begging animation.
    Assert.True(RunUntil(() => r._Think.Mode == js5Think.ThinkMode.ChaseFood && r._Anim.GetCurrentStateName() == "rig|Kaechitee", 10f));

    string heard = Heard(() => {
      Commands.Run("press F");
      // A destroyed Unity object compares equal to null, so this waits until the food has been
      // eaten up.
      Assert.True(RunUntil(() => food == null, 10f));
    });
    Assert.Contains("JS(Clone): SE01_eat1", heard);
    // Eating takes HP from 50 to above 85.
    Assert.True(r._Live.HitPoints > 85f, "HP " + r._Live.HitPoints);
  }

  [Fact]
  public void J37_TiredCreatureSleepsInBedAndWakes()
  {
    js5Root r = NewGame(1).Single();
    NoToy();
    Quiet(r, 1f, 1f, 0f);    // it may greet first, but no fear keeps it from the bed by the player
    r._Live.JSBEhav = js5LiveMgr.JSBehavType.優良;
    r._Live.Tired = 100f;
    // With Tired at 100 it must fall asleep within 30 s, within 1 m of the bed.
    Assert.True(RunUntil(() => r._Live.LiveStatValue == js5LiveMgr.LiveStat.sleep, 30f));
    Vector3 bed = GameObject.Find("JSBed").transform.position;
    Assert.True(Vector3.Distance(bed, r.transform.position) < 1f);
    // A further second lets the sleep animation start; any state whose name contains "Neteru"
    // passes.
    EngineLoop.Run(1f);
    Assert.Contains("Neteru", r._Anim.GetCurrentStateName());

    // It must wake within 65 s with Tired below 50, then finish its routine (IsRunningCoID below
    // zero) and show this face.
    Assert.True(RunUntil(() => r._Live.LiveStatValue == js5LiveMgr.LiveStat.awake, 65f));
    Assert.True(r._Live.Tired < 50f, "Tired " + r._Live.Tired);
    Assert.True(RunUntil(() => r.IsRunningCoID() < 0, 10f));
    Assert.Equal(js5Face.JsFacePreset.笑顔小, r._Face.CurrentFaceType.preset);
  }

  [Fact]
  public void J38_FullTankPoopsAtTheToiletOrIntoThePants()
  {
    js5Root[] js = NewGame(2);
    NoToy();
    // Sorted by JSID, so js[0] is good and js[1] is bad.
    js5Root good = js[0], bad = js[1];
    Quiet(good, 0f, 1f);
    good._Live.JSBEhav = js5LiveMgr.JSBehavType.優良;
    good._Live.PantsSet = 1;
    good._Live.UnkoTankValue = 150f;
    Quiet(bad, -2f, 1f);
    bad._Live.JSBEhav = js5LiveMgr.JSBehavType.糞蟲;
    bad._Live.PantsSet = 1;
    // 210 is past 200, so the 糞蟲 lets go on the spot.
    bad._Live.UnkoTankValue = 210f;

    // Past 200 a 糞蟲 lets go where it stands: into the pants, up to 100, then out.
    Assert.True(RunUntil(() => bad._Live.PanconLevel >= 100f, 2f));
    Assert.True(bad._Live.Pancon);
    Assert.True(bad.transform.Find("pants.Pancon").gameObject.activeSelf);

    // The 優良 walks to the toilet, pants off, and poops there.
    Assert.True(RunUntil(() => good._Anim.GetCurrentStateName() == "rig|UnkoPose", 20f));
    Vector3 toilet = GameObject.Find("JSToilet").transform.position;
    // It must be within 1.2 m of the toilet, with Pants 0 while posing and 1 again after the
    // routine ends.
    Assert.True(Vector3.Distance(toilet, good.transform.position) < 1.2f);
    Assert.Equal(0, good._Live.Pants);
    Assert.True(RunUntil(() => good.IsRunningCoID() < 0, 20f));
    Assert.Equal(1, good._Live.Pants);

    // The next time it waits in the pose again (0.9 s) before it lets go.
    Quiet(good, 0f, 1f);
    good._Live.UnkoTankValue = 150f;
    Assert.True(RunUntil(() => good._Anim.GetCurrentStateName() == "rig|UnkoPose", 20f));
    // Measures the time from the pose to the UnkoPP state.
    float posed = Time.time;
    Assert.True(RunUntil(() => good._Anim.GetCurrentStateName() == "rig|UnkoPP", 5f));
    Assert.True(Time.time - posed > 1.8f, "posed only " + (Time.time - posed) + " s");
    Assert.True(RunUntil(() => good.IsRunningCoID() < 0, 20f));

    GameObject[] unko = GameObject.FindGameObjectsWithTag("UNKO");
    // At least five pieces must lie within 1 m of where it stood.
    Assert.True(unko.Count(u => Vector3.Distance(u.transform.position, good.transform.position) < 1f) >= 5);
    Assert.All(unko, u => {
      Assert.Equal("F_UNKO", u.transform.parent.name);
      UnkoController c = u.GetComponent<UnkoController>();
      Assert.True(c._Fixed);
      // Precision 3: each piece's x scale equals its _Enagy.
      Assert.Equal(c._Enagy, u.transform.localScale.x, 3);    // grown from a tenth to its size
      Assert.True(u.GetComponent<Rigidbody>().isKinematic);
    });
    // Reflection reads the private _UnkoObjects list, which must hold exactly the tagged pieces;
    // both are sorted by instance ID before comparing.
    var listed = (List<GameObject>)typeof(js5World).GetField("_UnkoObjects", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameObject.Find("GameWorld").GetComponent<js5World>());
    Assert.Equal(unko.OrderBy(u => u.GetInstanceID()), listed.OrderBy(u => u.GetInstanceID()));
  }

  // Danger (near the player) before food, appeals, toys and the tank; a 優良 empties its tank at 80
  // before eating, the others only at 100 after eating; sleep comes last.
  [Fact]
  public void MainLoopPicksTheFirstNeedInItsOrder()
  {
    js5Root[] js = NewGame(5);
    NoToy();
    Food(-2.2f, 2.2f);
    Food(2.2f, 2.2f);
    // With two foods in place, the next lines set each JS so that a different need wins.
    EngineLoop.Run(0.5f);    // landed: only food on the ground is sought
    js5Root good = js[0], weak = js[1], bug = js[2], sleepy = js[3], scared = js[4];
    Quiet(good, -2.5f, 2.5f);
    Quiet(weak, 2.5f, 2.5f);
    Quiet(bug, -2.5f, -0.5f);
    Quiet(sleepy, 2.5f, -0.5f);
    Quiet(scared, 0f, -1.2f, 60f);
    good._Live.JSBEhav = js5LiveMgr.JSBehavType.優良;
    weak._Live.JSBEhav = sleepy._Live.JSBEhav = scared._Live.JSBEhav = js5LiveMgr.JSBehavType.弱弱;
    bug._Live.JSBEhav = js5LiveMgr.JSBehavType.糞蟲;
    // All of them start with HP 100, Tired 100 and tank 150, and the lines below change single
    // values.
    foreach (js5Root r in js) { r._Live.HitPoints = 100f; r._Live.Tired = 100f; r._Live.UnkoTankValue = 150f; }
    good._Live.UnkoTankValue = 90f;
    good._Live.HitPoints = weak._Live.HitPoints = 30f;
    good._Live.Tired = weak._Live.Tired = 0f;
    sleepy._Live.UnkoTankValue = 10f;
    // 0.2 s is 12 steps, which covers each JS's alternate-frame thinking turn.
    EngineLoop.Run(0.2f);
    // good: tank 90 is past 80 and comes before eating at HP 30. weak: HP 30 with a tank of 150
    // eats first. bug: HP 100 is not hungry and a tank of 150 is past 100. sleepy: a tank of 10
    // leaves only sleep. scared: near the player at Danger 60, danger wins over Tired 100 and a
    // tank of 150.
    Assert.Equal(js5Think.ThinkMode.doUnko, good._Think.Mode);
    Assert.Equal(js5Think.ThinkMode.eatFood, weak._Think.Mode);
    Assert.Equal(js5Think.ThinkMode.doUnko, bug._Think.Mode);
    Assert.Equal(js5Think.ThinkMode.atSleep, sleepy._Think.Mode);
    Assert.Equal(js5Think.ThinkMode.danger, scared._Think.Mode);
  }
}
