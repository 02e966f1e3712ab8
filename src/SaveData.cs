/*
 * Plain data that WorldSave packs with MessagePack before encrypting it.
 */
using MsgPack;
using System.Security.Cryptography;
using UnityEngine;

public class SaveData
{
  public int Id;
  public string Name;
  public float[] Param;
  public Chara Chara;
}

public class Chara
{
  public uint Power;
}
