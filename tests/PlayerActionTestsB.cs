/*
 * Drives the actions on a lifted creature (costume keys, skirt, naming, hair plucking, stroking,
 * neck), those on a standing one (punch, flick) and the ball through the host's scene, then checks
 * creature state, counters and shown text. Most tests go through NewGame, which deletes the save
 * files and starts a seeded game, then WalkUpTo, which aims the view with Aim and walks forward
 * until targeting picks the object; Lifted adds a Q press on top. WalkUpTo polls state one frame
 * at a time rather than waiting a fixed time.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using JS5Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs J17–J24 of issue 7: on a lifted JS dress-up, naming, hair, stroking and neck; on a
// standing one punch and flick; and the ball.
[Collection("engine")]
public class PlayerActionTestsB
{
  static js5World World { get { return GameObject.Find("GameWorld").GetComponent<js5World>(); } }

  /// <summary>
  /// First takes the first creature found in the scene and throws only if there is none.
  /// </summary>
  static js5Root JS { get { return EngineLoop.SceneObjects.Select(g => g.GetComponent<js5Root>()).First(r => r != null); } }

  static void Run(string command) { Commands.Run(command); }

  /// <summary>
  /// Transform.Find looks among direct children by name, so a missing part gives null and then a
  /// NullReferenceException.
  /// </summary>
  static GameObject Part(js5Root js, string name) { return js.transform.Find(name).gameObject; }

  static void NewGame(int seed)
  {
    foreach (string save in new[] { "SaveData/im_sys.js5", "SaveData/im_save.js5" }) {
      if (File.Exists(save)) { File.Delete(save); }   // a new game with the default settings
    }
    Scene.Build();
    Run("seed " + seed);
    Run("click Start");
    Run("wait 3");
  }

  /// <summary>
  /// Turns the view (mouse look, 2 degrees a unit) so that the line from `from` along the view
  /// passes through the point; `from` may move with the view.
  /// </summary>
  static void Aim(Transform from, Vector3 at, bool level = false)
  {
    // Ten rounds let the aim settle when `from` moves with the view, since the direction is worked
    // out afresh from its new position each round.
    for (int i = 0; i < 10; i++) {
      Vector3 d = at - from.position, cam = Camera.main.transform.eulerAngles;
      // Yaw is measured from +z toward +x: a target along +z gives 0, one along +x gives 90.
      float yaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
      // Negated because Unity's euler x grows when looking down; level keeps the pitch at 0 for
      // walking.
      float pitch = level ? 0f : -Mathf.Atan2(d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg;
      // DeltaAngle keeps each turn within -180..180, halving turns degrees into look units of 2
      // degrees, and the pitch is negated because a positive look value turns up. Example: view at
      // yaw 0, target at yaw 90 gives "look 45 0".
      Run(string.Format(CultureInfo.InvariantCulture, "look {0} {1}", Mathf.DeltaAngle(cam.y, yaw) / 2f, -Mathf.DeltaAngle(cam.x, pitch) / 2f));
    }
  }

  /// <summary>
  /// Faces the thing and walks up to it (W) until the sensor has picked it.
  /// </summary>
  static void WalkUpTo(GameObject go, System.Func<bool> picked)
  {
    Aim(Camera.main.transform, go.transform.position, true);
    Run("hold W");
    // At most 180 frames of walking; the assert after it fails if targeting never picked the
    // object.
    for (int i = 0; i < 180 && !picked(); i++) { EngineLoop.Step(); }
    Run("release W");
    Assert.True(picked());
  }

  static js5Root WalkUpToJS(int seed)
  {
    NewGame(seed);
    js5Root js = JS;
    WalkUpTo(js.gameObject, () => World.GetCurrentJSRoot() == js);
    return js;
  }

  static js5Root Lifted()
  {
    js5Root js = WalkUpToJS(1);
    Run("press Q");
    Run("wait 1");
    Assert.Same(js, World.HandedJS);
    return js;
  }

  [Fact]
  public void DressUpCyclesTheCostumesOfALiftedJSAndTLiftsTheSkirt()
  {
    js5Root js = Lifted();
    js5LiveMgr live = js._Live;
    js5Material.MaterialList hood = js._Mat._MatList.First(m => m.linkName == "zukin");
    for (int i = 0; i < 3; i++) {
      // The hood set runs 0, 1, 2 and back to 0, and the hood part is shown for every set but 0.
      int next = (live.ZukinSet + 1) % 3;
      Run("press 2");
      Assert.Equal(next, live.ZukinSet);
      Assert.Equal(next != 0, Part(js, "zukin").activeSelf);
      // For a shown hood, set n makes material n-1 of the hood's list the active one: set 2 gives
      // index 1.
      if (next != 0) { Assert.Equal(next - 1, hood.matsData.FindIndex(m => m.active)); }
    }
    // Each entry holds key, getter, highest set and the part shown for a non-zero set; pants go
    // only 0 to 1 and may show through either of two parts.
    var others = new (string key, System.Func<int> set, int max, string part)[] {
      ("3", () => live.FukuSet, 2, "fuku.002"), ("4", () => live.KutsuSet, 2, "kutu"), ("5", () => live.PantsSet, 1, "pants.Normal"),
      ("6", () => live.RibbonSet, 2, "ribbonHead"), ("7", () => live.BagSet, 2, "bag_rope") };
    foreach (var c in others) {
      for (int i = 0; i <= c.max; i++) {
        // Wraps to 0 after the highest set, so the max+1 presses bring each set back to where it
        // began.
        int next = c.set() == c.max ? 0 : c.set() + 1;
        Run("press " + c.key);
        Assert.Equal(next, c.set());
        Assert.Equal(next != 0, Part(js, c.part).activeSelf || (c.key == "5" && Part(js, "pants.Pancon").activeSelf));
      }
    }

    SkinnedMeshRenderer dress = Part(js, "fuku.002").GetComponent<SkinnedMeshRenderer>();
    int skirt = dress.sharedMesh.GetBlendShapeIndex("skirt_Up");
    // T raises the skirt blend shape above 99 and turns HohoAka on; a second T lowers it below 1
    // and turns HohoAka off.
    Run("press T");
    Run("wait 0.3");
    Assert.True(js._ItemAnim.IsSkirtUP());
    Assert.True(dress.GetBlendShapeWeight(skirt) > 99f);
    Assert.True(live.HohoAka);
    Run("press T");
    Run("wait 0.3");
    Assert.True(dress.GetBlendShapeWeight(skirt) < 1f);
    Assert.False(live.HohoAka);
    Run("wait 0.5");                // T came again before the blush had faded in: it fades out
    Assert.False(Part(js, "hoho").activeSelf);
  }

  [Fact]
  public void NIsTheNameDialogAndTheNameShowsAboveTheHeadTillF1()
  {
    js5Root js = Lifted();
    int hood = js._Live.ZukinSet;
    Run("press N");
    // While the dialog is open the 2 key leaves the hood as it was.
    Assert.Contains("[text] NameDialog", Commands.Show());
    Run("press 2");                 // the lift keys wait while the dialog is open
    Assert.Equal(hood, js._Live.ZukinSet);
    Run("type Mochi");
    Run("press Return");
    Run("wait 0.5");
    Assert.Equal("Mochi", js._Live.MyName);
    string shown = Commands.Show();
    Assert.DoesNotContain("NameDialog", shown);
    // After naming, the N prompt changes to its other text and the name appears as a label.
    Assert.Contains("[N]名前を変える", shown);
    TextMesh label = js.GetComponentInChildren<TextMesh>();
    Assert.Contains("[label] Mochi", shown);
    // The label floats 0.3 to 0.4 m above the head bone.
    Assert.InRange(label.transform.position.y - js._Bone.GetBone("head").tr.position.y, 0.3f, 0.4f);
    // F1 hides the label, and a second F1 shows it again.
    Run("press F1");
    Assert.DoesNotContain("[label]", Commands.Show());
    Run("press F1");
    Assert.Contains("[label] Mochi", Commands.Show());

    Run("press N");
    // The dialog opens again with the current name in its field.
    Assert.Equal("Mochi", GameObject.Find("NameField").GetComponent<InputField>().text);
    // "type" with no text clears the field, so the name becomes empty, the label goes and the
    // first N prompt comes back.
    Run("type");
    Run("press Return");
    Run("wait 0.5");
    Assert.Equal("", js._Live.MyName);
    shown = Commands.Show();
    Assert.DoesNotContain("[label]", shown);
    Assert.Contains("[N]名前をつける", shown);
  }

  [Fact]
  public void HoldingZPlucksTheFrontHair()
  {
    js5Root js = Lifted();
    float danger = js._Live.Danger;
    Run("hold Z");
    // Five seconds of Z pull out the front hair: HairFront falls to 0, the part is hidden, Danger
    // rises more than 45, and only the front counter counts it.
    Run("wait 5");
    Run("release Z");
    Assert.Equal(0, js._Live.HairFront);
    Assert.False(Part(js, "hair").activeSelf);
    Assert.True(js._Live.Danger > danger + 45f);
    Assert.Equal(1, World.GR_HairFrontPluckCnt);
    Assert.Equal(0, World.GR_HairBackPluckCnt);
    Assert.DoesNotContain("[Z]前髪", Commands.Show());
  }

  [Fact]
  public void LettingGoOfThePluckKeyEarlyKeepsTheHair()
  {
    js5Root js = Lifted();
    Run("hold X");
    Run("wait 1.5");
    Run("release X");
    // Let go after 1.5 s, the back hair stays even four seconds on, nothing is counted and Danger
    // stays below 10.
    Run("wait 4");
    Assert.Equal(1, js._Live.HairBack);
    Assert.True(Part(js, "back_hair").activeSelf);
    Assert.Equal(0, World.GR_HairBackPluckCnt);
    Assert.True(js._Live.Danger < 10f);
  }

  [Fact]
  public void HoldingVStrokesItHappierAndCalmer()
  {
    js5Root js = Lifted();
    // Danger starts at 60, and eight seconds of V must bring it below 45, raise Happy by more than
    // 10 and leave the creature awake.
    js._Live.Danger = 60f;
    float happy = js._Live.Happy;
    Run("hold V");
    Run("wait 8");
    Run("release V");
    Assert.True(js._Live.Happy > happy + 10f);
    Assert.True(js._Live.Danger < 45f);
    Assert.Equal(js5LiveMgr.LiveStat.awake, js._Live.LiveStatValue);
  }

  [Fact]
  public void StrokingAMukanjouBreathJSPastTheFourthLaughEndsIt()
  {
    js5Root js = Lifted();
    // The behaviour type is set directly; fourteen seconds of stroking leave the creature dead,
    // and the announcement is shown within six more.
    js._Live.JSBEhav = js5LiveMgr.JSBehavType.mukanjou_breath;
    Run("hold V");
    Run("wait 14");
    Run("release V");
    Assert.Equal(js5LiveMgr.LiveStat.dead, js._Live.LiveStatValue);
    Run("wait 6");
    Assert.Contains("名無し ちゃんが【昇天】しました。", Commands.Show());
  }

  [Fact]
  public void HoldingHAbout4sTwistsTheNeck()
  {
    js5Root js = Lifted();
    js._Emotion.Namida(true);       // tears that have dried
    js._Emotion.Namida(false);
    Run("hold H");
    Run("wait 5");
    Run("release H");
    Assert.Equal(js5LiveMgr.LiveStat.dead, js._Live.LiveStatValue);
    // The face material is found by name prefix; after the snap its _BlendTex01 texture is
    // majinamida.
    Material face = Part(js, "body").GetComponent<SkinnedMeshRenderer>().materials.First(m => m.name.StartsWith("tex_face2"));
    Assert.Equal("majinamida", face.GetTexture("_BlendTex01").name);
    Assert.False(js._Ghost.AutoRecover);
    CharacterJoint neck = js._Ghostbone.GetBone("head").go.GetComponent<CharacterJoint>();
    // The head joint ends with a twist range of -40 to 65 degrees and a swing of 45.
    Assert.Equal(-40f, neck.lowTwistLimit.limit);
    Assert.Equal(65f, neck.highTwistLimit.limit);
    Assert.Equal(45f, neck.swing1Limit.limit);
    // The announcement comes within 3.5 s more, and GR_MinLivingJSTime records a life of under 60
    // s.
    Run("wait 3.5");
    Assert.Contains("名無し ちゃんを【首コキャ】しました。", Commands.Show());
    Assert.True(World.GR_MinLivingJSTime < 60f);

    int hood = js._Live.ZukinSet;
    Run("press 2");                 // a dead JS is not dressed
    Assert.Equal(hood, js._Live.ZukinSet);
  }

  [Fact]
  public void LettingGoOfHBeforeTheSnapLeavesItAlive()
  {
    js5Root js = Lifted();
    Run("hold H");
    // Two and a half seconds of H are not enough; two seconds after release the creature is still
    // awake and AutoRecover is still on.
    Run("wait 2.5");
    Run("release H");
    Run("wait 2");
    Assert.Equal(js5LiveMgr.LiveStat.awake, js._Live.LiveStatValue);
    Assert.True(js._Ghost.AutoRecover);
  }

  [Fact]
  public void RAndTheLeftButtonPunch()
  {
    js5Root js = WalkUpToJS(1);
    float hp = js._Live.HitPoints;
    Run("press R");
    Run("wait 0.5");
    Assert.True(js._Ghost.IsRagdoll());
    // A punch costs between 3 and 3.5 HP.
    Assert.InRange(hp - js._Live.HitPoints, 3f, 3.5f);
    Assert.Equal(1, World.GR_PunchCnt);

    // Four seconds let it get up; it is walked up to again before the left button gives the second
    // punch.
    Run("wait 4");
    Assert.False(js._Ghost.IsRagdoll());
    WalkUpTo(js.gameObject, () => World.GetCurrentJSRoot() == js);
    Run("mouse left down");
    Run("wait 0.1");
    Run("mouse left up");
    Run("wait 0.5");
    Assert.True(js._Ghost.IsRagdoll());
    Assert.Equal(2, World.GR_PunchCnt);
  }

  [Fact]
  public void HoldingGThenLettingGoFlicks()
  {
    js5Root js = WalkUpToJS(1);
    float hp = js._Live.HitPoints;
    Run("hold G");
    // A two-second hold arms the flick, and releasing it flicks: GR_DekopinCnt counts one, the
    // creature falls and loses more than 1 HP.
    Run("wait 2");
    Run("release G");
    Run("wait 0.5");
    Assert.Equal(1, World.GR_DekopinCnt);
    Assert.True(js._Ghost.IsRagdoll());
    Assert.True(js._Live.HitPoints < hp - 1f);
  }

  [Fact]
  public void LettingGoOfGBeforeTheFlickIsArmedResumesTheJS()
  {
    js5Root js = WalkUpToJS(1);
    // The private _CoPaused flag is read by reflection: the creature is paused while G is held and
    // resumes after an early release.
    FieldInfo paused = typeof(js5Root).GetField("_CoPaused", BindingFlags.Instance | BindingFlags.NonPublic);
    Run("hold G");
    Run("wait 1");
    Assert.True((bool)paused.GetValue(js));
    Run("release G");
    Run("wait 0.5");
    Assert.False((bool)paused.GetValue(js));
    Assert.Equal(0, World.GR_DekopinCnt);
    Assert.False(js._Ghost.IsRagdoll());
  }

  [Fact]
  public void TheBallIsPickedUpChargedAndThrownWhereThePlayerLooks()
  {
    NewGame(2);
    // Seed 2 gives exactly one TOY-tagged object; Single throws if there are none or several.
    GameObject ball = GameObject.FindGameObjectsWithTag("TOY").Single();
    js5Root js = JS;
    // The ball is picked only when it is the current object and no creature is current, so E takes
    // the ball.
    WalkUpTo(ball, () => World.GetCurrentObjectGO() == ball && World.GetCurrentJSGo() == null);
    GageScript gage = GameObject.Find("Player").GetComponent<GageScript>();
    js5ObjectPositioner held = ball.GetComponent<js5ObjectPositioner>();
    Assert.True(held.AddTargetAim(js.transform.position));   // the JS goes for it too
    Run("press E");
    Run("wait 1");
    held.DelTargetAim();                                      // and gives up once it is taken
    // While held, the ball's Rigidbody is kinematic, PlayerKeeping is set and the gauge is shown.
    Assert.True(ball.GetComponent<Rigidbody>().isKinematic);
    Assert.True(ball.GetComponent<js5ObjectPositioner>().PlayerKeeping);
    Assert.True(gage.GageEnabled);

    float hp = js._Live.HitPoints;
    // Aims from the Home transform to 0.2 m above the creature's root.
    Aim(GameObject.Find("Home").transform, js.transform.position + Vector3.up * 0.2f);
    Run("hold Space");
    Run("wait 1");
    // One second of Space fills the power gauge.
    Assert.True(GameObject.Find("PowerGage").GetComponent<Image>().fillAmount > 0.99f);
    Run("release Space");
    Run("wait 0.5");
    Assert.False(gage.GageEnabled);
    // The throw hides the gauge, counts one ball attack, knocks the creature over and costs it
    // more than 5 HP.
    Assert.Equal(1, World.GR_BallAttackCnt);
    Assert.True(js._Ghost.IsRagdoll());
    Assert.True(js._Live.HitPoints < hp - 5f);
  }

  // Hard throws into the north-west corner, up over the north wall's top, and straight up from inside the ceiling: the
  // ball stays in the room.
  [Theory]
  [InlineData(-9f, 6f)]
  [InlineData(-1f, 12f)]
  [InlineData(0f, 45f)]
  public void AHardThrowStaysInTheRoom(float dx, float dy)
  {
    NewGame(2);
    GameObject ball = GameObject.FindGameObjectsWithTag("TOY").Single();
    WalkUpTo(ball, () => World.GetCurrentObjectGO() == ball && World.GetCurrentJSGo() == null);
    Run("press E");
    Run("wait 1");
    // Level aim at (0, 1.5, 9), then the offset: (-9, 6) turns 18 degrees left and 12 up, (-1, 12)
    // 2 left and 24 up, and (0, 45) 90 up.
    Aim(Camera.main.transform, new Vector3(0f, 1.5f, 9f), true);
    Run(string.Format(CultureInfo.InvariantCulture, "look {0} {1}", dx, dy));
    Run("hold Space");
    Run("wait 1");
    Run("release Space");
    Run("wait 3");
    // Unity's null check: the ball must still exist, and then lie inside the room's bounds.
    Assert.True(ball != null);
    Assert.InRange(ball.transform.position.x, -3f, 3f);
    Assert.InRange(ball.transform.position.z, -3f, 5.2f);
    Assert.InRange(ball.transform.position.y, -0.1f, 2.5f);
  }

  [Fact]
  public void PShowsTheGaugeWhileHeld()
  {
    NewGame(1);
    GageScript gage = GameObject.Find("Player").GetComponent<GageScript>();
    // P shows the gauge only while it is held.
    Run("hold P");
    Run("wait 0.1");
    Assert.True(gage.GageEnabled);
    Run("release P");
    Run("wait 0.1");
    Assert.False(gage.GageEnabled);
  }
}
