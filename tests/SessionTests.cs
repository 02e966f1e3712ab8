/*
 * Plays whole sessions through text commands and checks what the game keeps across them: the save
 * and continue cycle, rejected or corrupt files, settings and the unlock flag surviving a restart,
 * quitting through the end dialog, config sliders, screenshots and deleting the dead. Fresh
 * removes both files under SaveData before building the scene, so each test starts from a new
 * game. NewGameWithTwo then starts a game whose creature count the tests expect to be two. Kill
 * zeroes a creature's hit points and waits until it is dead.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using JS5Host;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class SessionTests
{
  /// <summary>
  /// GameObject.Find runs on every access, so the property follows whatever scene the latest
  /// Scene.Build made.
  /// </summary>
  static js5World World { get { return GameObject.Find("GameWorld").GetComponent<js5World>(); } }

  static js5Root[] Creatures()
  {
    return EngineLoop.SceneObjects.Select(g => g.GetComponent<js5Root>()).Where(r => r != null).ToArray();
  }

  static void Fresh()
  {
    Directory.CreateDirectory("SaveData");
    File.Delete("SaveData/im_sys.js5");
    File.Delete("SaveData/im_save.js5");
    Scene.Build();
    Commands.Run("seed 1");
  }

  static void NewGameWithTwo()
  {
    Fresh();
    // StartNum 1 is the choice these tests rely on for two creatures, as the later count checks
    // show.
    Commands.Run("select StartNum 1");
    Commands.Run("click Start");
    Commands.Run("wait 2");
  }

  static void Kill(js5Root js)
  {
    js._Live.HitPoints = 0f;
    // The loop waits at most 20 steps of 0.5 s, 10 s in all; the assert fails if the creature has
    // not died by then.
    for (int i = 0; i < 20 && js._Live.LiveStatValue != js5LiveMgr.LiveStat.dead; i++) { Commands.Run("wait 0.5"); }
    Assert.Equal(js5LiveMgr.LiveStat.dead, js._Live.LiveStatValue);
  }

  [Fact]
  public void SaveAndContinueBringTheSameCreaturesBack()
  {
    NewGameWithTwo();
    js5Root[] js = Creatures();
    js[1]._Live.MyName = "Tama";
    Kill(js[0]);

    // The first Escape is refused with EndNo, and the dialog must then be gone. Only the second
    // Escape confirms with EndYes.
    Commands.Run("press Escape");
    Commands.Run("click EndNo");
    Assert.DoesNotContain("EndYes", Commands.Show());
    Commands.Run("press Escape");
    Commands.Run("click EndYes");
    // The values are taken before the 2 s wait, so they are what the save holds and not anything
    // changed afterwards.
    var saved = js.Select(r => new { r._Live.MyName, r._Live.LiveStatValue, r._Live.JSBEhav, r._Live.FukuSet, r._Live.HitPoints, r.transform.position }).ToArray();
    Commands.Run("wait 2");
    Assert.True(File.Exists("SaveData/im_save.js5"));
    // Saving clears the creatures and the toy and returns to the title screen, which shows the
    // version text.
    Assert.Empty(Creatures());
    Assert.Empty(GameObject.FindGameObjectsWithTag("TOY"));
    Assert.Contains("Game Ver.", Commands.Show());

    Commands.Run("click Continue");
    Commands.Run("wait 2");
    js5Root[] back = Creatures();
    Assert.Equal(2, back.Length);
    // Creatures are paired by index, so continuing must bring them back in the order they were
    // saved.
    for (int i = 0; i < 2; i++) {
      js5LiveMgr live = back[i]._Live;
      Assert.Equal(saved[i].MyName, live.MyName);
      Assert.Equal(saved[i].LiveStatValue, live.LiveStatValue);
      Assert.Equal(saved[i].JSBEhav, live.JSBEhav);
      Assert.Equal(saved[i].FukuSet, live.FukuSet);
      // Hit points may differ by up to 0.5 and positions by under 0.3 after loading.
      Assert.Equal(saved[i].HitPoints, live.HitPoints, 0.5f);
      Assert.True(Vector3.Distance(saved[i].position, back[i].transform.position) < 0.3f);
    }
    // The dead creature comes back lying as a ragdoll, while the living one is not paused.
    Assert.True(back[0]._Ghost.IsRagdoll());
    Assert.False(back[1].RootPause);
    Assert.Single(GameObject.FindGameObjectsWithTag("TOY"));
  }

  [Fact]
  public void ASaveOfAnotherVersionLeavesTheWorldAsItWas()
  {
    Fresh();
    using (FileStream file = File.Create("SaveData/im_save.js5")) {
      BinaryFormatter bf = new BinaryFormatter();
      // Two records are written, a header and an empty object, each as the IV bytes followed by
      // the ciphertext, both through BinaryFormatter. Each round trip first checks that EncryptAes
      // and DecryptAes agree. The header's gameVer and saveVer values are ones that Continue does
      // not load.
      foreach (string json in new[] { "{\"gameVer\":\"js5.0.1\",\"saveVer\":\"0.3\",\"jscount\":1}", "{}" }) {
        string iv;
        byte[] data;
        js5World.EncryptAes(Encoding.UTF8.GetBytes(json), out iv, out data);
        byte[] back;
        js5World.DecryptAes(data, iv, out back);
        Assert.Equal(json, Encoding.UTF8.GetString(back));
        bf.Serialize(file, Encoding.UTF8.GetBytes(iv));
        bf.Serialize(file, data);
      }
    }

    Commands.Run("click Continue");
    Commands.Run("wait 2");
    Assert.Empty(Creatures());
    Assert.Empty(GameObject.FindGameObjectsWithTag("TOY"));
    Assert.Contains("[text] Start: Start", Commands.Show());   // back on the title's buttons
  }

  [Fact]
  public void CorruptSystemAndSaveFilesStartAfresh()
  {
    Directory.CreateDirectory("SaveData");
    // Both files are filled with the same 400 bytes from a generator seeded with 7, so neither one
    // parses.
    byte[] noise = new byte[400];
    new System.Random(7).NextBytes(noise);
    File.WriteAllBytes("SaveData/im_sys.js5", noise);
    File.WriteAllBytes("SaveData/im_save.js5", noise);
    Scene.Build();
    Commands.Run("wait 0.1");
    // The unreadable system file leaves the voice volume at its default of 1.
    Assert.Equal(1f, World.GR_VoiceVol);        // the defaults
    Commands.Run("click Continue");
    Commands.Run("wait 2");
    Assert.Empty(Creatures());
    Assert.Contains("[text] Start: Start", Commands.Show());
    Commands.Run("click Exit");
    Commands.Run("wait 0.1");
    Assert.True(EngineLoop.HasQuit);
    // Exit writes the system file anew, so its size no longer matches the 400 bytes of noise.
    Assert.NotEqual(noise.Length, new FileInfo("SaveData/im_sys.js5").Length);   // written anew
  }

  [Fact]
  public void SettingsAndTheDDNPUnlockAreReadBackAfterQuitAndNewStart()
  {
    Fresh();
    Commands.Run("click Config");
    Commands.Run("wait 0.1");
    Commands.Run("slide VolumeVoice 0.3");
    Commands.Run("slide ShadowQuality 2");
    Commands.Run("click Close");
    Commands.Run("wait 0.1");
    World.GR_UnlockDDNP = true;
    Commands.Run("click Exit");
    Commands.Run("wait 0.1");
    Assert.True(EngineLoop.HasQuit);

    // Shadows are set to Low before the rebuild, so reading High afterwards proves that slider
    // value 2 was loaded from the system file.
    QualitySettings.shadowResolution = ShadowResolution.Low;
    Scene.Build();
    Commands.Run("wait 0.1");
    Assert.Equal(0.3f, World.GR_VoiceVol);
    Assert.Equal(ShadowResolution.High, QualitySettings.shadowResolution);
    Assert.Contains("\"_UnlockDDNP\":true", Commands.Run("inspect DDNPoster PosterGimicDDNP"));
  }

  [Fact]
  public void ClosingTheWindowInPlayShowsTheEndDialogFirst()
  {
    NewGameWithTwo();
    // The first quit is held back to show the end dialog while both creatures stay. The second
    // quit returns no message and leaves the system file written.
    Assert.Equal("the game did not quit\n", Commands.Run("quit"));
    Assert.Contains("EndYes", Commands.Show());
    Assert.Equal(2, Creatures().Length);

    Assert.Equal("", Commands.Run("quit"));
    Assert.True(File.Exists("SaveData/im_sys.js5"));
  }

  [Fact]
  public void ConfigSliderSetsItsSettingAndItsField()
  {
    NewGameWithTwo();
    Commands.Run("press F3");
    Commands.Run("slide VolumeSE 0.4");
    Commands.Run("slide ShadowQuality 1");
    Commands.Run("slide Antialias 3");
    // The Antialias slider at 3 gives 8 samples, and ShadowQuality 1 gives Medium. Each change
    // sets both the engine setting and the matching world field, and the SE volume reaches every
    // creature's sound.
    Assert.Equal(8, QualitySettings.antiAliasing);
    Assert.Equal(8, World.GR_AntiAliasLevel);
    Assert.Equal(0.4f, World.GR_SEVol);
    Assert.All(Creatures(), r => Assert.Equal(0.4f, r._Sound.EffectVolume));
    Assert.Equal(ShadowResolution.Medium, QualitySettings.shadowResolution);
    Assert.Equal(ShadowResolution.Medium, World.GR_ShadowLevel);

    // Reset puts SE back to 1 and shadows back to Low, and F3 then closes the panel.
    Commands.Run("click Reset");
    Assert.Equal(1f, World.GR_SEVol);
    Assert.Equal(ShadowResolution.Low, World.GR_ShadowLevel);
    Commands.Run("press F3");
    Assert.False(GameObject.Find("Canvas").transform.Find("SysPanel").gameObject.activeSelf);
  }

  [Fact]
  public void F12WritesAPngScreenshot()
  {
    NewGameWithTwo();
    // Files that were already there are excluded, so Single finds exactly the one new screenshot.
    string[] before = Directory.GetFiles("ScreenShot");
    Commands.Run("press F12");
    Commands.Run("wait 0.1");
    string shot = Directory.GetFiles("ScreenShot", "techa*.png").Except(before).Single();
    // These four bytes open the PNG signature.
    Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(shot).Take(4));
    Assert.Equal(1, World.GR_ScreenShotCnt);
  }

  [Fact]
  public void DeleteRemovesTheDeadButNotTheLiving()
  {
    NewGameWithTwo();
    js5Root[] js = Creatures();
    Kill(js[0]);
    // With one creature dead, no creature is returned as the current one.
    Assert.Null(World.GetCurrentJSGo());

    Commands.Run("press Delete");
    Commands.Run("wait 2");
    // Delete leaves only the living creature, and the world's count drops to 1.
    Assert.Equal(new[] { js[1] }, Creatures());
    Assert.Equal(1, World.GetJSNum());
  }
}
