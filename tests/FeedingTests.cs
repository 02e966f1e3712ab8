/*
 * Plays the feeding menu, the DDNP and SHOP posters, the ordered box and the door to the WC by
 * sending host commands, then checks the scene and the js5World counters. Each test begins with
 * NewGame, which deletes the saves, rebuilds the scene and starts a seeded one-JS game, so no test
 * relies on another's state. Walk and Choose turn a key hold or a pie-menu pick into command
 * sequences. Where timing matters to within a frame, the tests step EngineLoop themselves instead
 * of using "wait", recording Time.time at the frame where a condition first holds.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JS5Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Feeding, the DDNP and SHOP posters, the JS box and the move to the WC, played through the host.
[Collection("engine")]
public class FeedingTests
{
  /// <summary>
  /// Looked up again on every access, so it always reaches the GameWorld of the most recently built
  /// scene.
  /// </summary>
  static js5World World { get { return GameObject.Find("GameWorld").GetComponent<js5World>(); } }

  static js5Root[] Creatures()
  {
    // Every scene object that carries a js5Root, in EngineLoop.SceneObjects order.
    return EngineLoop.SceneObjects.Select(g => g.GetComponent<js5Root>()).Where(r => r != null).ToArray();
  }

  static void Run(params string[] lines)
  {
    foreach (string line in lines) { Commands.Run(line); }
  }

  // A new game with one JS, three seconds in.
  static js5Root NewGame()
  {
    // File.Delete throws if the directory is missing, but not if the file is, so the directory is
    // created first and then both deletes always succeed.
    Directory.CreateDirectory("SaveData");
    File.Delete("SaveData/im_sys.js5");
    File.Delete("SaveData/im_save.js5");
    // With both save files gone the build starts fresh, not from a saved game.
    Scene.Build();
    // StartNum 0 is the first entry, a single JS, which the Single on the next line requires; seed
    // 1 makes the run repeatable.
    Run("seed 1", "select StartNum 0", "click Start", "wait 3");
    return Creatures().Single();
  }

  static void Walk(string key, float seconds)
  {
    // InvariantCulture keeps the decimal point a dot on any machine: Walk("W", 0.8f) sends "hold
    // W", "wait 0.8", "release W", "wait 0.1", and the last wait lets the move settle.
    Run("hold " + key, "wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture), "release " + key, "wait 0.1");
  }

  // Holds F, moves the pie cursor one cell by (dx, dy) and lets F go.
  static void Choose(int dx, int dy)
  {
    // The short wait lets the pie menu open before the cursor moves.
    Run("hold F", "wait 0.1");
    if (dx != 0 || dy != 0) {
      // Five look steps per call push the cursor one cell in that direction; with (0, 0) F is only
      // held and released, which leaves the cursor on the centre.
      for (int i = 0; i < 5; i++) { Run("look " + dx + " " + dy); }
    }
    // The wait gives the chosen item time to appear before the caller checks for it.
    Run("release F", "wait 0.2");
  }

  static GameObject[] Tagged(string tag)
  {
    return GameObject.FindGameObjectsWithTag(tag);
  }

  [Fact]
  public void KonpeitoFromTheMenuIsHeldDroppedAndEatenBiteByBite()
  {
    // The live manager is kept so HP, tank and Happy can be read every frame below.
    js5LiveMgr live = NewGame()._Live;
    Choose(1, 1);
    GameObject konpeito = Tagged("KONPEITO").Single();
    // While held, the konpeito sits under F_FOOD, is kinematic and is marked as kept by the
    // player.
    Assert.Equal("F_FOOD", konpeito.transform.parent.name);
    Assert.True(konpeito.GetComponent<js5ObjectPositioner>().PlayerKeeping);
    Assert.True(konpeito.GetComponent<Rigidbody>().isKinematic);
    Assert.Equal(1, World.GR_GivenKonpeito);
    Assert.Equal(0, World.GR_GivenFoods);

    // A second press of F drops what is held, which hands it back to physics.
    Run("press F");
    Assert.False(konpeito.GetComponent<js5ObjectPositioner>().PlayerKeeping);
    Assert.False(konpeito.GetComponent<Rigidbody>().isKinematic);

    // Each bite adds a tenth of the konpeito's heal (10) to HP and the tank and of its happy (30).
    int bites = 0;
    // The loop allows up to 1500 steps (25 s at 60 steps a second) and stops after the tenth bite.
    float hp = live.HitPoints, tank = live.UnkoTankValue, happy = live.Happy, tankGain = 0f, happyGain = 0f;
    for (int i = 0; i < 60 * 25 && bites < 10; i++) {
      EngineLoop.Step();
      // A bite is a single step in which HP rises by more than 0.5; it must be 1 to one decimal
      // place, a tenth of the heal of 10.
      if (live.HitPoints - hp > 0.5f) {
        bites++;
        Assert.Equal(1f, live.HitPoints - hp, 1);
        // Tank and Happy gains are summed only on bite steps, so their drift between bites is not
        // counted.
        tankGain += live.UnkoTankValue - tank;
        happyGain += live.Happy - happy;
      }
      // The baseline moves on every step, so a bite is always measured against the frame just
      // before it.
      hp = live.HitPoints;
      tank = live.UnkoTankValue;
      happy = live.Happy;
    }
    Assert.Equal(10, bites);
    // Precision 0 compares whole numbers: 10 bites × 1 = 10 for the tank and 10 × 3 = 30 for
    // Happy.
    Assert.Equal(10f, tankGain, 0);
    Assert.Equal(30f, happyGain, 0);
    Run("wait 0.1");
    // After the tenth bite nothing tagged KONPEITO is left.
    Assert.Empty(Tagged("KONPEITO"));
  }

  [Fact]
  public void EmptySlotsGiveNothingAndTheTenSlotDropsARing()
  {
    NewGame();
    Choose(0, 0);     // the centre cancels
    Choose(1, 0);     // the right slot is empty
    Choose(-1, 1);    // DDNP is hidden until unlocked
    // None of the three picks spawned anything or moved a counter.
    Assert.Empty(Tagged("FOOD"));
    Assert.Empty(Tagged("KONPEITO"));
    Assert.Equal(0, World.GR_GivenFoods + World.GR_GivenKonpeito + World.GR_GivenDDNP);

    // One step down is the ten slot: one FOOD object is held, while the counter already reads 10.
    Choose(0, -1);
    Assert.Single(Tagged("FOOD"));
    Assert.Equal(10, World.GR_GivenFoods);
    // Dropped, it becomes ten loose pieces.
    Run("press F", "wait 0.5");
    GameObject[] foods = Tagged("FOOD");
    Assert.Equal(10, foods.Length);
    Assert.All(foods, f => Assert.False(f.GetComponent<js5ObjectPositioner>().PlayerKeeping));
    // The centre is the mean of the ten positions.
    Vector3 centre = foods.Aggregate(Vector3.zero, (s, f) => s + f.transform.position) / 10f;
    // Only x and z are compared, so landing height does not matter: each piece lies about 0.1 from
    // the centre, which puts them on a ring.
    Assert.All(foods, f => Assert.Equal(0.1f, Vector3.Distance(new Vector3(f.transform.position.x, 0f, f.transform.position.z), new Vector3(centre.x, 0f, centre.z)), 1));
    Run("wait 1");
    Assert.All(foods, f => Assert.True(f.GetComponent<js5ObjectPositioner>().ObjectOnGround));   // none stays perched on a neighbour

    Choose(1, 1);     // F is free again
    Assert.Single(Tagged("KONPEITO"));
  }

  // From the room's middle, walks left into the DDNP poster; returns the time the player entered it.
  static float WalkToTheDDNPPoster()
  {
    // From the start point, W takes the player to the room's middle before A carries him onto the
    // poster.
    Walk("W", 0.8f);
    Bounds poster = GameObject.Find("DDNPoster").GetComponent<Collider>().bounds;
    Collider player = GameObject.Find("Player").GetComponent<CapsuleCollider>();
    // Zero serves as "not yet"; the game is already three seconds in, so a real entry time is
    // never zero.
    float entered = 0f;
    Run("hold A");
    // A is held for 60 steps, one second, and the first step in which the capsule's bounds meet
    // the poster's is recorded.
    for (int i = 0; i < 60; i++) {
      EngineLoop.Step();
      if (entered == 0f && player.bounds.Intersects(poster)) { entered = Time.time; }
    }
    Run("release A");
    return entered;
  }

  [Fact]
  public void FiveSecondsAtTheDDNPPosterUnlockDDNP()
  {
    NewGame();
    float entered = WalkToTheDDNPPoster();
    // Steps until the unlock or until six seconds after entry, whichever comes first.
    while (!World.GR_UnlockDDNP && Time.time < entered + 6f) { EngineLoop.Step(); }
    // The unlock must come between 4.95 and 5.1 s after the player first touched the poster.
    Assert.InRange(Time.time - entered, 4.95f, 5.1f);
    Run("wait 1.5");
    // The info text carries this exact line once the unlock has been shown.
    Assert.Contains("InfoText: 【ドドンパ　Mini】 /  が利用可能になりました。", Commands.Show());

    // With F held, menu entries M6 and M8 are now active; releasing without a move leaves the menu
    // with nothing chosen.
    Run("hold F", "wait 0.1");
    Assert.True(GameObject.Find("M6").activeSelf);
    Assert.True(GameObject.Find("M8").activeSelf);
    Run("release F", "wait 0.2");
    // The slot that gave nothing before the unlock now gives a DDNP.
    Choose(-1, 1);
    Assert.Equal("DDNP(Clone)", Tagged("FOOD").Single().name);
    Assert.Equal(1, World.GR_GivenDDNP);
  }

  [Fact]
  public void LeavingTheDDNPPosterStartsTheFiveSecondsAgain()
  {
    NewGame();
    WalkToTheDDNPPoster();
    // The player touches the poster for 3.5 s, steps out right and back in, then stays another 3.5
    // s. That is 7 s in all, but only about 4 s since re-entry, so there is no unlock yet; 1.5 s
    // more passes 5 s and it unlocks.
    Run("wait 3.5");
    Walk("D", 0.4f);
    Walk("A", 0.4f);
    Run("wait 3.5");
    Assert.False(World.GR_UnlockDDNP);
    Run("wait 1.5");
    Assert.True(World.GR_UnlockDDNP);
  }

  // Walks to the SHOP poster and orders; returns once the box has landed with its JS inside.
  static JSBOXScript OrderBox()
  {
    // From the start, D then W brings the player to the SHOP poster, where key 1 orders.
    Walk("D", 1.1f);
    Walk("W", 1.1f);
    Run("press 1");
    // Steps up to 600 times (10 s) until a JSBOX exists, then waits two seconds for it to land.
    for (int i = 0; i < 60 * 10 && Tagged("JSBOX").Length == 0; i++) { EngineLoop.Step(); }
    Run("wait 2");
    return Tagged("JSBOX").Single().GetComponent<JSBOXScript>();
  }

  static js5Root Boxed()
  {
    // The JS inside the box is the only one with a negative JSID; it becomes 2 when it wakes.
    return Creatures().Single(r => r._Live.JSID < 0);
  }

  [Fact]
  public void KeyOneAtTheShopOrdersABoxThatDropsAtTheFarthestPoint()
  {
    NewGame();
    Walk("D", 1.1f);
    Walk("W", 1.1f);
    // The shop's order prompt is shown while the player touches the poster.
    Assert.Contains("[1] 仔実装を注文する", Commands.Show());
    Run("press 1");
    Assert.Contains("ただいま配送中です", Commands.Show());
    // Zero means the order notice has not been seen yet; otherwise this holds the Time.time of the
    // first step that shows it.
    float shown = 0f;
    for (int i = 0; i < 60 * 10 && Tagged("JSBOX").Length == 0; i++) {
      EngineLoop.Step();
      if (shown == 0f && Commands.Show().Contains("InfoText: 仔実装を注文しました")) { shown = Time.time; }
    }
    Assert.NotEqual(0f, shown);
    // The box must appear between 3 and 5.6 s after the notice.
    Assert.InRange(Time.time - shown, 3f, 5.6f);
    Vector3 drop = GameObject.Find("DropPoint01").transform.position, box = Tagged("JSBOX").Single().transform.position;
    // Only x and z are compared, because the box's height depends on its fall.
    Assert.Equal(new Vector2(drop.x, drop.z), new Vector2(box.x, box.z));
    Assert.True(World.IsJSBox());
  }

  [Fact]
  public void TheBoxDropsAtThePointFarthestFromThePlayer()
  {
    NewGame();
    Walk("D", 1.1f);
    Walk("W", 1.1f);
    Run("press 1");
    Walk("A", 1.6f);    // over to DropPoint01's side while the box is on its way
    for (int i = 0; i < 60 * 10 && Tagged("JSBOX").Length == 0; i++) { EngineLoop.Step(); }
    Vector3 drop = GameObject.Find("DropPoint02").transform.position, box = Tagged("JSBOX").Single().transform.position;
    Assert.Equal(new Vector2(drop.x, drop.z), new Vector2(box.x, box.z));
  }

  [Fact]
  public void WithAHundredJSTheShopTakesNoOrder()
  {
    NewGame();
    // Reflection reaches the private _ActiveJS list, and repeats of the first JS pad it to 100
    // entries, so only the count changes.
    List<js5Root> active = (List<js5Root>)typeof(js5World).GetField("_ActiveJS", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(World);
    while (active.Count < 100) { active.Add(active[0]); }
    Walk("D", 1.1f);
    Walk("W", 1.1f);
    // At 100 the order prompt is missing, and pressing 1 anyway, then waiting past the 5.6 s
    // delivery window, brings neither notice nor box.
    Assert.DoesNotContain("[1]", Commands.Show());
    Run("press 1", "wait 8");
    Assert.DoesNotContain("仔実装を注文しました", Commands.Show());
    Assert.Empty(Tagged("JSBOX"));
  }

  [Fact]
  public void TheBoxOpensAndTheJSInsideWakesGreetsAndJoins()
  {
    NewGame();
    JSBOXScript box = OrderBox();
    js5Root js = Boxed();
    // Boxed, the JS is frozen and left out of GetJSNum, GR_WellcomJS reads 2, and the JS sits at
    // the box's AttachPoint.
    Assert.Equal(js5LiveMgr.LiveStat.freeze, js._Live.LiveStatValue);
    Assert.Equal(1, World.GetJSNum());
    Assert.Equal(2, World.GR_WellcomJS);
    Assert.Equal(box.transform.Find("AttachPoint").position, js.transform.position);

    Walk("A", 1.6f);
    Assert.Contains("[1] 箱を開ける", Commands.Show());
    // Key 1 opens the box, and the box's animator reaches OpenBox2; the JS inside still has JSID
    // -1 until it is woken.
    Run("press 1", "wait 1.5");
    Assert.True(box.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("OpenBox2"));
    Assert.Contains("[1] 仔実装を起こす", Commands.Show());
    Assert.Equal(-1, js._Live.JSID);

    // Sound output goes to Console.Out, so it is captured in a StringWriter, and the finally block
    // always puts the console back.
    StringWriter sounds = new StringWriter();
    TextWriter console = System.Console.Out;
    System.Console.SetOut(sounds);
    Animator anim = js.GetComponent<Animator>();
    bool idle;
    try {
      Run("sound on", "press 1");
      // Steps up to 1200 times (20 s) until the JS's animator reaches idle004; the result is
      // stored and asserted after the console is restored.
      for (int i = 0; i < 60 * 20 && !anim.GetCurrentAnimatorStateInfo(0).IsName("rig|idle004"); i++) { EngineLoop.Step(); }
      idle = anim.GetCurrentAnimatorStateInfo(0).IsName("rig|idle004");
      // The extra 2.1 s gives the greeting voice time to print before sound is switched off.
      Run("wait 2.1", "sound off");
    } finally {
      System.Console.SetOut(console);
    }
    Assert.Equal(2, World.GetJSNum());
    Assert.Equal(2, js._Live.JSID);
    Assert.Equal(js5LiveMgr.LiveStat.awake, js._Live.LiveStatValue);
    // The greeting is one of these two voices, printed under the JS's object name.
    Assert.Matches("JS\\(Clone\\): (TCA01|TES03)", sounds.ToString());
    Assert.True(idle);
    // Once the JS has joined, the box's collider is off and the world no longer reports a box.
    Assert.False(box.GetComponent<BoxCollider>().enabled);
    Assert.False(World.IsJSBox());
  }

  [Fact]
  public void KickingOrTippingTheBoxThrowsTheJSOut()
  {
    NewGame();
    OrderBox();
    js5Root js = Boxed();
    Walk("A", 1.6f);
    // A kick (K) wakes the JS without key 1: it gets JSID 2, is awake, and lands as a ragdoll.
    Run("press K", "wait 1");
    Assert.Equal(2, js._Live.JSID);
    Assert.Equal(js5LiveMgr.LiveStat.awake, js._Live.LiveStatValue);
    Assert.True(js._Ghost.IsRagdoll());
    Assert.False(World.IsJSBox());

    // A second NewGame in the same test starts over for the tipping case.
    NewGame();
    JSBOXScript box = OrderBox();
    js = Boxed();
    // Tilted 85° about z, the box throws the JS out within half a second.
    box.transform.rotation = Quaternion.Euler(0f, 0f, 85f);
    Run("wait 0.5");
    Assert.Equal(2, js._Live.JSID);
    Assert.True(js._Ghost.IsRagdoll());
  }

  [Fact]
  public void KeyOneAtTheDoorGoesToTheWCAndBack()
  {
    NewGame();
    Transform player = GameObject.Find("Player").transform;
    Image cover = GameObject.Find("TitlePanel").GetComponent<Image>();
    // A look of 45 across turns the player toward the door before he walks to it.
    Run("look 45 0");                                // faces the door
    Walk("W", 0.8f);
    Assert.Contains("[1] 便所へ行く", Commands.Show());
    Vector3 at = player.position;
    Run("press 1");
    // Up to 120 steps (2 s): while the player has not moved, the area must still be ROOM.
    for (int i = 0; i < 120 && player.position == at; i++) {
      Assert.Equal("ROOM", World.PlayerArea);
      EngineLoop.Step();
    }
    // On the step the player moves, the cover is fully opaque and he stands exactly at X_WC.
    Assert.Equal(1f, cover.color.a);
    Assert.Equal("WC", World.PlayerArea);
    Assert.Equal(GameObject.Find("X_WC").transform.position, player.position);
    Run("wait 1");
    // One second later the cover has faded back to clear.
    Assert.Equal(0f, cover.color.a);
    Assert.Contains("[1] 部屋へ戻る", Commands.Show());   // arrived touching the WC's door
    Run("press 1", "wait 1.5");
    Assert.Equal("ROOM", World.PlayerArea);
    Assert.Equal(GameObject.Find("X_ROOM").transform.position, player.position);
  }

  [Fact]
  public void AJSHeldInTheHandComesAlongToTheWC()
  {
    js5Root js = NewGame();
    // Short W and A walks bring the player to the JS; E picks it up and the 1.5 s wait lets that
    // finish.
    Walk("W", 0.4f);
    Walk("A", 0.3f);
    Run("press E", "wait 1.5");
    Assert.Same(js, World.HandedJS);
    // D and S bring the player back to the door, and key 1 takes him to the WC.
    Walk("D", 1f);
    Walk("S", 0.4f);
    Run("press 1", "wait 3");
    Assert.Equal("WC", World.PlayerArea);
    Assert.Same(js, World.HandedJS);
    // The held JS is found on the WC's field, so it moved with the player.
    Assert.Equal("WC_BASE", World.GetField(js.transform.position).name);
    Assert.Equal(0f, GameObject.Find("TitlePanel").GetComponent<Image>().color.a);
    Assert.True(GameObject.Find("Wall_ROOM").GetComponent<Collider>().enabled);
  }
}
