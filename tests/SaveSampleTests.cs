/*
 * Checks that adding a WorldSave component writes a save file laid out as an int 16, a 16-byte IV,
 * then a length-prefixed ciphertext with nothing after it. The ciphertext must decrypt and unpack
 * through MsgPack into the expected sample values. It also checks how ValueLib.cycric wraps past
 * its bounds.
 */
using System.IO;
using System.Text;
using MsgPack;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class SaveSampleTests
{
  [Fact]
  public void WorldSaveWritesTheSampleSaveThatReadsBack()
  {
    EngineLoop.Reset();
    Directory.CreateDirectory("SaveData");
    File.Delete("SaveData/save.jss5");
    new GameObject("Saver").AddComponent<WorldSave>();

    byte[] iv, data;
    using (var reader = new BinaryReader(File.OpenRead("SaveData/save.jss5")))
    {
      Assert.Equal(16, reader.ReadInt32());
      iv = reader.ReadBytes(16);
      data = reader.ReadBytes(reader.ReadInt32());
      // The whole stream must be consumed, so no bytes may follow the declared data block.
      Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
    }
    byte[] plain;
    // The IV bytes are turned into a string because DecryptAes takes the IV in that form.
    WorldSave.DecryptAes(data, Encoding.UTF8.GetString(iv), out plain);
    SaveData save = new ObjectPacker().Unpack<SaveData>(plain);
    Assert.Equal(new ObjectPacker().Pack(save), plain);    // no padding left over
    Assert.Equal(1, save.Id);
    Assert.Equal("Volvox", save.Name);
    Assert.Equal(new[] { 0.1f, 0.2f }, save.Param);
    Assert.Equal(530000u, save.Chara.Power);
  }
}

public class ValueLibTests
{
  [Fact]
  public void CycricWrapsToTheOtherBoundAndKeepsTheBounds()
  {
    // Stepping past a bound lands on the other bound rather than wrapping by remainder: 2+1 past
    // max 2 gives 0, 0-1 below min 0 gives 2, and 1+1 reaching 2 stays 2.
    Assert.Equal(0, ValueLib.cycric(2, 1, 0, 2));
    Assert.Equal(2, ValueLib.cycric(0, -1, 0, 2));
    Assert.Equal(2, ValueLib.cycric(1, 1, 0, 2));
    // For floats, 9+2=11 goes past 10 and lands on 0, not on 1, while 9+1=10 sits on the bound and
    // is kept.
    Assert.Equal(0f, ValueLib.cycric(9f, 2f, 0f, 10f));
    Assert.Equal(10f, ValueLib.cycric(9f, 1f, 0f, 10f));
  }
}
