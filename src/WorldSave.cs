/*
 * Round-trips a sample SaveData through the save file when the component wakes. The object is
 * packed with MessagePack and encrypted with AES in CBC mode under a fixed key and a fresh random
 * IV. It is written as the IV bytes, then the ciphertext, each preceded by its length as a 32-bit
 * integer. The same layout is read back, decrypted with the stored IV and unpacked into a new
 * SaveData. EncryptAes and DecryptAes must share the key and cipher settings for this to work.
 */
using MsgPack;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class WorldSave : MonoBehaviour
{
  private static readonly string EncryptKey = "YOUR_32_CHARACTER_ENCRYPTION_KEY";
  /// <summary>
  /// Sixteen characters from PasswordChars are single bytes in UTF-8, giving the 16-byte IV that a
  /// 128-bit block size needs.
  /// </summary>
  private static readonly int EncryptPasswordCount = 16;
  private static readonly string PasswordChars =
    "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
  private static readonly int PasswordCharsLength = PasswordChars.Length;
  private static readonly string SavePath = "SaveData/save.jss5";
  private static readonly ObjectPacker Packer = new ObjectPacker();
  void Awake()
  {
    //セーブデータ作成
    SaveData saveData = new SaveData();
    saveData.Id = 1;
    saveData.Name = "Volvox";
    saveData.Param = new[] { 
      0.1f, 0.2f
    };
    saveData.Chara = new Chara { Power = 530000 };

    //MessagePackで保存用データを作成
    var serializedData = Packer.Pack(saveData);

    //セーブデータを暗号化
    string iv;
    byte[] encryptedData;
    EncryptAes(serializedData, out iv, out encryptedData);

    //初期化ベクトルをbyte[]に変換
    var ivBytes = Encoding.UTF8.GetBytes(iv);

    //初期化ベクトルの後に暗号化したデータをファイル保存
    using (var fileStream = new FileStream(SavePath, FileMode.Create, FileAccess.Write))
    using (var writer = new BinaryWriter(fileStream))
    {
      // Each block is prefixed by its length so the reader knows how many bytes to take, and the
      // read below must follow the same order.
      writer.Write(ivBytes.Length);
      writer.Write(ivBytes);
      writer.Write(encryptedData.Length);
      writer.Write(encryptedData);

    }

    //暗号化したセーブデータを読み
    byte[] ivBinary = null;
    byte[] encryptedBinary = null;
    using (var fileStream = new FileStream(SavePath, FileMode.Open, FileAccess.Read))
    using (var reader = new BinaryReader(fileStream))
    {
      int length = reader.ReadInt32();
      ivBinary = reader.ReadBytes(length);

      length = reader.ReadInt32();
      encryptedBinary = reader.ReadBytes(length);
    }

    //初期化ベクトルを文字列に変換
    string ivString = Encoding.UTF8.GetString(ivBinary);

    //暗号化データを複合化
    byte[] decryptedData;
    DecryptAes(encryptedBinary, ivString, out decryptedData);

    //複合化したデータをセーブデータ型にしてUnUnpack
    SaveData loadData = Packer.Unpack<SaveData>(decryptedData);
  }

  /// <summary>
  /// AES暗号化
  /// </summary>
  /// <param name="src">暗号化したいデータ</param>
  /// <param name="iv">初期化ベクトル</param>
  /// <param name="dst">暗号化したデータ</param>
  public static void EncryptAes(byte[] src, out string iv, out byte[] dst)
  {
    //初期化ベクトルを生成
    iv = CreatePassword(EncryptPasswordCount);

    dst = null;
    using (var alg = new RijndaelManaged())
    {
      alg.Padding = PaddingMode.PKCS7;
      alg.Mode = CipherMode.CBC;
      alg.KeySize = 256;
      alg.BlockSize = 128;

      // The key's UTF-8 bytes must number 32 to match KeySize 256, or creating the encryptor
      // fails.
      var key = Encoding.UTF8.GetBytes(EncryptKey);
      //CreateEncryptorの第二引数に初期ベクトルを指定する必要があります。
      var initialVector = Encoding.UTF8.GetBytes(iv);

      using (var encryptor = alg.CreateEncryptor(key, initialVector))
      using (var memory = new MemoryStream())
      using (var stream = new CryptoStream(memory, encryptor, CryptoStreamMode.Write))
      {
        stream.Write(src, 0, src.Length);
        // FlushFinalBlock writes the PKCS7-padded last block before the memory is copied out;
        // without it the tail of the data would be missing.
        stream.FlushFinalBlock();
        dst = memory.ToArray();
      }
    }
  }

  /// <summary>
  /// AES複合化
  /// </summary>
  /// <param name="src">複号化したいデータ</param>
  /// <param name="iv">初期化ベクトル</param>
  /// <param name="dst">複合化したデータ</param>
  public static void DecryptAes(byte[] src, string iv, out byte[] dst)
  {
    // PKCS7 ciphertext is never shorter than its plaintext, so this buffer can hold all of it; it
    // is cut to the bytes read, which drops the room the padding took.
    dst = new byte[src.Length];

    using (var alg = new RijndaelManaged())
    {
      alg.Padding = PaddingMode.PKCS7;
      alg.Mode = CipherMode.CBC;
      alg.KeySize = 256;
      alg.BlockSize = 128;

      var key = Encoding.UTF8.GetBytes(EncryptKey);
      // The IV string must be the one EncryptAes produced for this data, turned into bytes the
      // same way.
      var initialVector = Encoding.UTF8.GetBytes(iv);
      using (var decryptor = alg.CreateDecryptor(key, initialVector))
      using (var memory = new MemoryStream(src))
      using (var stream = new CryptoStream(memory, decryptor, CryptoStreamMode.Read))
      {
        System.Array.Resize(ref dst, stream.ReadAtLeast(dst, dst.Length, false));
      }
    }
  }

  /// <summary>
  /// ランダム文字列生成
  /// </summary>
  /// <param name="count">作成したい文字列数</param>
  /// <returns></returns>
  public static string CreatePassword(int count)
  {
    var builder = new StringBuilder(count);
    var randomBytes = new byte[count];
    using (var rng = new RNGCryptoServiceProvider())
    {
      rng.GetBytes(randomBytes);
    }
    for (var i = count - 1; i >= 0; --i)
    {
      // Each random byte picks a character by remainder: byte 200 gives 200 % 62 = 14, which is
      // 'e'; the backwards loop only changes which byte comes first.
      var ch = PasswordChars[randomBytes[i] % PasswordCharsLength];
      builder.Append(ch);
    }
    return builder.ToString();
  }
}
