/*
 * Plays one game from the title screen to quit through host commands only. It starts two
 * creatures, checks that they were registered, unpaused and given IDs, and checks that a toy was
 * placed. After 30 s it checks that each has moved and that its Tired value has changed. Quitting
 * takes two commands and leaves a system save behind.
 */
using System.IO;
using System.Linq;
using JS5Host;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class HostTests
{
  static js5Root[] Creatures()
  {
    return EngineLoop.SceneObjects.Select(g => g.GetComponent<js5Root>()).Where(r => r != null).ToArray();
  }

  [Fact]
  public void NewGameWithNCreaturesThroughTheHostScene()
  {
    File.Delete("SaveData/im_sys.js5");
    File.Delete("SaveData/im_save.js5");
    Scene.Build();
    // The version line is on the title screen and is gone once play starts.
    Assert.Contains("Game Ver. 5.0.1-0.4(β)", Commands.Show());

    Commands.Run("select StartNum 1");   // the second entry: two creatures
    Commands.Run("click Start");
    Commands.Run("wait 5");
    js5Root[] js = Creatures();
    Assert.Equal(2, js.Length);
    Assert.Equal(2, GameObject.Find("GameWorld").GetComponent<js5World>().GetJSNum());
    Assert.All(js, r => Assert.False(r.RootPause));
    Assert.All(js, r => Assert.True(r._Live.JSID > 0));
    Assert.Equal("F_OBJECT", GameObject.FindGameObjectsWithTag("TOY").Single().transform.parent.name);
    Assert.DoesNotContain("Game Ver.", Commands.Show());

    Vector3[] at = js.Select(r => r.transform.position).ToArray();
    float[] tired = js.Select(r => r._Live.Tired).ToArray();
    Commands.Run("wait 30");
    for (int i = 0; i < js.Length; i++) {
      Assert.NotEqual(at[i], js[i].transform.position);
      Assert.NotEqual(tired[i], js[i]._Live.Tired);
    }

    // The second quit returns an empty reply, the loop reports it has quit, and im_sys.js5 has
    // been written.
    Commands.Run("quit");   // in play the first close only shows the end dialog
    Assert.Equal("", Commands.Run("quit"));
    Assert.True(EngineLoop.HasQuit);
    Assert.True(File.Exists("SaveData/im_sys.js5"));
  }
}
