/*
 * Checks death, the balcony, DDNP bursting, toy play, flushing, ragdoll recovery and per-area
 * muting by starting seeded games and moving the player or a JS straight to the needed spot.
 * PlayerToWC places the player at the room's door and presses key 1, and PlayerToToilet goes on
 * from there up to the toilet. IntoTheWater puts a JS at BENKI_FALL_POS. The tests then wait, read
 * js5World counters and the on-screen text, and check state on the JS's live, ghost, sensor, sound
 * and AI parts.
 */
using System.Linq;
using JS5Host;
using UnityEngine;
using Xunit;

// J39 to J44: death, balcony, DDNP, toy play, the toilet, ragdoll and area tracking.
[Collection("engine")]
public class LifeTestsB
{
  /// <summary>
  /// Looked up again on every access, so it always reaches the current scene's GameWorld.
  /// </summary>
  static js5World World { get { return GameObject.Find("GameWorld").GetComponent<js5World>(); } }

  static js5Root[] Creatures()
  {
    return EngineLoop.SceneObjects.Select(g => g.GetComponent<js5Root>()).Where(r => r != null).ToArray();
  }

  static GameObject Player { get { return GameObject.Find("Player"); } }

  static js5Root[] NewGame(int count)
  {
    Scene.Build();
    Commands.Run("seed 1");
    Commands.Run("select StartNum " + (count - 1));
    Commands.Run("click Start");
    Commands.Run("wait 2");
    return Creatures();
  }

  // The player goes to the WC through the room's door (key 1).
  static void PlayerToWC()
  {
    // Placed at the room's door and turned toward +x; after a 0.2 s wait, key 1 takes him through
    // it.
    Player.transform.position = new Vector3(2.1f, 0.9f, -1.2f);
    Player.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
    Commands.Run("wait 0.2");
    Commands.Run("press 1");
    Commands.Run("wait 2");
    Assert.Equal("WC", World.PlayerArea);
  }

  // ... and walks up to the toilet.
  static void PlayerToToilet()
  {
    PlayerToWC();
    // Turned toward +z, 0.6 s of W brings him up to the toilet.
    Player.transform.rotation = Quaternion.identity;
    Commands.Run("hold W");
    Commands.Run("wait 0.6");
    Commands.Run("release W");
    Commands.Run("wait 0.1");
  }

  static void IntoTheWater(js5Root js)
  {
    js.transform.position = GameObject.Find("BENKI_FALL_POS").transform.position;
  }

  [Fact]
  public void DeathAtZeroHitPointsLeavesTheCorpseAndTellsIt()
  {
    js5Root js = NewGame(1)[0];
    js._Live.HitPoints = 0f;
    // Seven seconds after HP reaches zero it is dead and a ragdoll, GR_PakinJS reads 1, and the
    // body is still counted by GetJSNum.
    Commands.Run("wait 7");
    Assert.Equal(js5LiveMgr.LiveStat.dead, js._Live.LiveStatValue);
    Assert.True(js._Ghost.IsRagdoll());
    Assert.Equal(1, World.GR_PakinJS);
    string screen = Commands.Show();
    Assert.Contains("[text] InfoText: 名無し ちゃんが【パキン】しました。 / 飼育期間：", screen);
    Assert.Contains("[JS 1]", screen);
    Assert.Equal(1, World.GetJSNum());
  }

  [Fact]
  public void DeathMessageCutsTheNameToSevenLetters()
  {
    js5Root js = NewGame(1)[0];
    js._Live.MyName = "ABCDEFGHIJ";
    js._Live.HitPoints = 0f;
    Commands.Run("wait 7");
    // A ten-letter name is cut to its first seven letters, ABCDEFG.
    Assert.Contains("[text] InfoText: ABCDEFG ちゃんが【パキン】", Commands.Show());
  }

  [Fact]
  public void OnTheBalconyWithThePlayerAwayItWalksTheBalconyPointsAndDashesInWhenHeComesBack()
  {
    js5Root js = NewGame(1)[0];
    // z = 4 puts it on the balcony, whose area the sensor reports as BAL_BASE.
    js.transform.position = new Vector3(0f, 0f, 4f);
    PlayerToWC();
    Vector3[] points = { GameObject.Find("Bal_OML01").transform.position, GameObject.Find("Bal_OML02").transform.position, GameObject.Find("Bal_OML03").transform.position };
    bool reached = false;
    // Up to 16 waits of 0.5 s (8 s) for it to come within 0.2 of any of the three balcony points.
    for (int i = 0; i < 16 && !reached; i++) {
      Commands.Run("wait 0.5");
      reached = points.Any(p => Vector3.Distance(p, js.transform.position) < 0.2f);
    }
    Assert.True(reached);
    Assert.Equal(js5Think.ThinkMode.inBalcony, js._Think.Mode);
    Assert.Equal("BAL_BASE", js._Sensor.MyAreaName);
    // With the player in the WC, its voice is muted.
    Assert.Equal(0f, js._Sound.VoiceVolume);

    // Back in the room (the balcony's sliding door is open): it sets off for amzDrop_03.
    Vector3 exit = GameObject.Find("amzDrop_03").transform.position;
    Commands.Run("press 1");
    bool dash = false;
    // Up to 300 steps (5 s). The JS counts as dashing once the player is back in ROOM and the
    // agent's remaining distance matches the flat distance to amzDrop_03 within 0.01.
    for (int i = 0; i < 300 && !dash; i++) {
      EngineLoop.Step();
      Vector3 to = exit - js.transform.position;
      dash = World.PlayerArea == "ROOM" && Mathf.Abs(js._AIC.agent.remainingDistance - new Vector3(to.x, 0f, to.z).magnitude) < 0.01f;
    }
    Assert.True(dash);
  }

  [Fact]
  public void EatenDDNPBurstsWhenItsTimerRunsOut()
  {
    js5Root js = NewGame(1)[0];
    // HP 50 makes it hungry, and the DDNP is placed 0.4 m ahead of it under F_FOOD.
    js._Live.HitPoints = 50f;
    GameObject ddnp = Object.Instantiate(Prefabs.Foods[2], js.transform.position + js.transform.forward * 0.4f, Quaternion.identity);
    ddnp.transform.SetParent(GameObject.Find("F_FOOD").transform);
    Commands.Run("wait 6");
    // Eaten within 6 s, it has not burst yet; 10 s later the JS is a ragdoll and UNKO objects
    // exist.
    Assert.True(ddnp == null);
    Assert.False(js._Ghost.IsRagdoll());
    Assert.Empty(GameObject.FindGameObjectsWithTag("UNKO"));
    Commands.Run("wait 10");
    Assert.True(js._Ghost.IsRagdoll());
    Assert.NotEmpty(GameObject.FindGameObjectsWithTag("UNKO"));
  }

  [Fact]
  public void ItPlaysWithTheBallItSenses()
  {
    js5Root js = NewGame(1)[0];
    // An empty tank keeps pooping from coming first.
    js._Live.UnkoTankValue = 0f;
    PlayerToWC();     // out of the room: no appeals to the player meanwhile
    Transform ball = GameObject.FindGameObjectsWithTag("TOY")[0].transform;
    Vector3 heldAt = Vector3.zero;
    bool held = false, played = false;
    // Checks up to 60 times at 0.25 s intervals (15 s). Held means playToy mode with the ball
    // above 0.2; played means the ball has since moved more than 0.3 from where it was first seen
    // held.
    for (int i = 0; i < 60 && !played; i++) {
      Commands.Run("wait 0.25");
      if (!held && js._Think.Mode == js5Think.ThinkMode.playToy && ball.position.y > 0.2f) {
        held = true;
        heldAt = ball.position;
      }
      played = held && Vector3.Distance(ball.position, heldAt) > 0.3f;
    }
    Assert.True(held);
    Assert.True(played);
  }

  [Fact]
  public void TheToiletFlushesTheJSInTheWaterOutOfTheRoom()
  {
    js5Root js = NewGame(1)[0];
    IntoTheWater(js);
    PlayerToToilet();
    // At the toilet the JS is marked as in the bowl, and the flush option appears.
    Assert.True(js._Live.InBenki);
    Assert.Contains("[text] SpecialMenuText: [1] 水を流す", Commands.Show());
    Commands.Run("press 1");
    Commands.Run("wait 1.5");
    Assert.Equal(Benki.BenkiStep.Begin, js._Think.GetBenkiStep);
    Commands.Run("wait 10");
    // A destroyed Unity object compares equal to null: the flushed JS is gone and no longer
    // counted.
    Assert.True(js == null);
    Assert.Equal(0, World.GetJSNum());
    Assert.Equal(1, World.GR_FlushToilet);
    Assert.Equal(1, World.GR_FlushLivingJS);
  }

  [Fact]
  public void FlushCountsTheLivingTheKilledAndTheMostInTheBowl()
  {
    js5Root[] js = NewGame(2);
    IntoTheWater(js[0]);
    IntoTheWater(js[1]);
    // One living and one dead JS go into the bowl together, so both flush counters move.
    js[1]._Live.LiveStatValue = js5LiveMgr.LiveStat.dead;
    PlayerToToilet();
    Commands.Run("press 1");
    Commands.Run("press 1");     // pressed again while it flushes: no second flush
    Commands.Run("wait 12");
    Assert.Equal(1, World.GR_FlushToilet);
    Assert.Equal(1, World.GR_FlushLivingJS);
    Assert.Equal(1, World.GR_FlushKilledJS);
    // The most ever in the bowl is 2, and the flush leaves no creatures.
    Assert.Equal(2, World.GR_maxBenkiJS);
    Assert.Empty(Creatures());

    Commands.Run("press 1");     // an empty bowl: a flush, the most stays
    // The count rises at once, without a wait.
    Assert.Equal(2, World.GR_FlushToilet);
    Assert.Equal(2, World.GR_maxBenkiJS);
  }

  [Fact]
  public void AKickRagdollsItThenItLandsStandsUpAndIsMutedOutOfThePlayersRoom()
  {
    js5Root js = NewGame(1)[0];
    // Set 0.6 m along +z from the player and 0.9 m lower, where the kick reaches it.
    js.transform.position = Player.transform.position + new Vector3(0f, -0.9f, 0.6f);
    Commands.Run("press K");
    Commands.Run("wait 0.3");
    Assert.True(js._Ghost.IsRagdoll());
    Commands.Run("wait 5");
    Assert.False(js._Ghost.IsRagdoll());
    Assert.True(js._AIC.CanWalking());
    // Five seconds later it is standing at floor height on FLOOR_BASE and can be heard.
    Assert.InRange(js.transform.position.y, -0.05f, 0.05f);
    Assert.Equal("FLOOR_BASE", js._Sensor.MyAreaName);
    Assert.True(js._Sound.VoiceVolume > 0f);

    PlayerToWC();
    // With the player in the WC, its voice and effects are both muted.
    Assert.Equal(0f, js._Sound.VoiceVolume);
    Assert.Equal(0f, js._Sound.EffectVolume);
  }

  [Fact]
  public void SentBeyondTheBalconyItStopsAtTheFloorsEdge()
  {
    js5Root js = NewGame(1)[0];
    js.RootPause = true;                                  // no thinking of its own
    GameObject beyond = new GameObject("Beyond");
    // The target is at z = 9, beyond the balcony; the agent arrives but stops between 4.5 and 5.2
    // at floor height.
    beyond.transform.position = new Vector3(0f, 0f, 9f);
    js.transform.position = new Vector3(0f, 0f, 0f);
    js._AIC.SetTarget(beyond.transform);
    Commands.Run("wait 8");
    Assert.True(js._AIC.IsArrived());
    Assert.InRange(js.transform.position.z, 4.5f, 5.2f);
    Assert.InRange(js.transform.position.y, -0.05f, 0.05f);
  }

  /// <summary>
  /// A 2 × 0.2 × 2 box whose top face sits at top, because the centre is 0.1 below the object.
  /// </summary>
  static void Ledge(string name, string tag, Vector3 top)
  {
    GameObject go = new GameObject(name);
    if (tag != null) { go.tag = tag; }
    go.transform.position = top;
    BoxCollider box = go.AddComponent<BoxCollider>();
    box.center = new Vector3(0f, -0.1f, 0f);
    box.size = new Vector3(2f, 0.2f, 2f);
  }

  [Fact]
  public void ItRecoversOnlyOnTheGroundAndAboveZero()
  {
    js5Root[] js = NewGame(3);
    // LowGround is tagged GROUND but lies below zero; Shelf is above zero but untagged.
    Ledge("LowGround", "GROUND", new Vector3(10f, -1f, 0f));
    Ledge("Shelf", null, new Vector3(-10f, 0.5f, 0f));
    js[1].transform.position = new Vector3(10f, -0.9f, 0f);
    js[2].transform.position = new Vector3(-10f, 0.6f, 0f);
    // 0.3 s lets the two moved JS settle before all three are ragdolled.
    Commands.Run("wait 0.3");
    foreach (js5Root r in js) { r._Ghost.Ragdoll(true); }
    Commands.Run("wait 4");
    // Only js[0], on the floor, stands up. js[1] is on ground but below zero, and js[2] is above
    // zero but not on ground, so both stay ragdolls.
    Assert.False(js[0]._Ghost.IsRagdoll());
    Assert.True(js[1]._Ghost.IsRagdoll());
    Assert.True(js[1]._Ghost.OnGround);
    Assert.True(js[2]._Ghost.IsRagdoll());
    Assert.False(js[2]._Ghost.OnGround);
    Assert.True(js[2].transform.position.y > 0f);
  }
}
