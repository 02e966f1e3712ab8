/*
 * Runs the game world from one MonoBehaviour. It builds rectangular floor areas from ground
 * renderers, keeps the list of live JS objects, routes sound volumes to registered sounds, and
 * tracks play statistics and settings. It also drives the title screen and the save and load
 * cycle. Start wires everything up and reads the encrypted settings file. Each Update then
 * advances the title state machine, handles the F3, F12 and Delete keys, and runs one step each of
 * the save and load state machines. Both files are sequences of AES-encrypted JSON records, each
 * written through BinaryFormatter as an IV byte array followed by a ciphertext byte array.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using UnityStandardAssets.Characters.FirstPerson;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class js5World : MonoBehaviour
{
    /// <summary>
    /// ゲームのバージョン
    /// </summary>
    private static string _GameVersion = "js5.0.1";
    /// <summary>
    /// Save files are written with this version, and LoadAndMakeJS refuses any save whose header
    /// carries a different one.
    /// </summary>
    private static string _SaveVersion = "0.4";
    /// <summary>
    /// Both data paths are relative, so they resolve against the process working directory. Start
    /// creates the SaveData folder if it is missing.
    /// </summary>
    private static string _SaveFilePath = "SaveData/im_save.js5";
    private static string _SystemFilePath = "SaveData/im_sys.js5";
    private static string _ScreenShotPath = "ScreenShot";
    /// <summary>
    /// セッティングのデータファイルのバージョン
    /// </summary>
    private static string _SysFileVersion = "0.3";

    /// <summary>
    /// Holds both play statistics and user settings. InitGR reads it and SaveGameResults writes it
    /// as one JSON record, so a field added here is saved with no other change.
    /// </summary>
    [System.Serializable]
    public class GameResults
    {
        public float gameTime;
        public int wellcomeJS;
        public int pakinJS;
        public int goodbyJS;
        public int givenFoods;
        public int givenKonpeito;
        public int givenDDNP;
        public bool unlockKonpeito;
        public bool unlockDDNP;
        public int punchCnt;
        public int kickCnt;
        public int dekopinCnt;
        public int pickupCnt;
        public int likePickpart;
        public int ballAttackCnt;
        public int hairFrontPluckCnt;
        public int hairBackPluckCnt;
        public int flushToilet;
        public int flushLivingJS;
        public int flushKilledJS;
        public int maxBenkiJS;
        public int maxTankJS;
        /// <summary>
        /// The current counters are stored alongside the maxima, so a restored file carries the
        /// last running count as well.
        /// </summary>
        public int currentTankJS;
        public int maxExistJSCnt;
        public int currentExistJS;
        public float maxLivingJSTime;
        public float minLivingJSTime;
        public int screenShotCnt;
        public float masterVol;
        public float voiceVol;
        public float seVol;
        public float envVol;
        public int antialiasLevel;
        public int textureLevel;
        public ShadowResolution shadowLevel;
        public JSFieldObjectMaxCnt viewobjectLevel;
        public bool printFPS;
        public bool mouseUnlock;
        public int selectedPickpart;
    }
    /// <summary>
    /// GameResultsのデータのヘッダ
    /// </summary>
    public class SystemHeader
    {
        public string gameVersion;
        public string systemVersion;
    }

    /// <summary>
    /// データのヘッダのクラス
    /// </summary>
    public class SaveDataHeader
    {
        public string gameVer;
        public string saveVer;
        public int jscount;
        public int jsid;
    }

    /// <summary>
    /// BinaryWriterで書くJSの最小限の環境情報
    /// </summary>
    public class WorldData
    {
        public Vector3 playerPosition;
        public Quaternion playerRotation;
        //JSBOXの追加
        public bool jsbox;
        public Vector3 jsboxPosition;
    }

    /// <summary>
    /// ゲームオブジェクトの総数制限
    /// </summary>
    public enum JSFieldObjectMaxCnt
    {
        Low=100,
        Mid=200,
        High=400
    }

    /// <summary>
    /// セーブデータの読み込みでbyte[]以外の型を許可しない
    /// </summary>
    private sealed class ByteArrayOnlyBinder : SerializationBinder
    {
        /// <summary>
        /// Every type the formatter asks this binder to resolve is rejected with a
        /// SerializationException. DecryptLoad casts each record it reads to byte[].
        /// </summary>
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            throw new SerializationException("Unexpected type in save data: " + typeName);
        }
    }

    /// <summary>
    /// ゲーム内データ
    /// </summary>
    [SerializeField]
    GameResults _GameResults = new GameResults();

    /// <summary>
    /// ゲーム全体の時間
    /// </summary>
    [SerializeField]
    float _WorldTime=0f;

    [SerializeField]
    bool _WorldPause=false;

    [SerializeField]
    GameObject _JSPrefab;

    [SerializeField]
    GameObject _SpawnPoint;

    /// <summary>
    /// Shared by the settings reader, the settings writer and both state machines. Only one of them
    /// should have it open at a time, because each one overwrites the field with its own stream.
    /// </summary>
    FileStream file;
    BinaryFormatter bf;

    /// <summary>
    /// Filled by step 0 of saving or of loading. The load loop reads jscount from it to know how
    /// many JS records follow the header.
    /// </summary>
    SaveDataHeader saveHeader;

    /// <summary>
    /// Save state machine: 0 writes the header, 1 writes one JS record per tick, 2 unpauses the JS,
    /// 3 closes the file and resets to 0.
    /// </summary>
    [SerializeField]
    int _SaveStep=0;

    [SerializeField]
    bool _NowSaving=false;

    /// <summary>
    /// Next Time.time at which the next JS record may be written, 0.05 s after the last one.
    /// </summary>
    float _NextSaveTime;

    int _SaveJSNo;

    /// <summary>
    /// Load state machine: 0 reads the header, 1 destroys the current JS, 2 spawns and fills each
    /// JS, 3 waits for them to register and unpauses them, 4 closes the file and returns to play.
    /// </summary>
    [SerializeField]
    int _LoadStep = 0;

    [SerializeField]
    bool _NowLoading = false;

    float _NextLoadTime;

    int _LoadJSNo;

    /// <summary>
    /// The JS just instantiated but not yet filled with data. It is null between records, which
    /// tells the load loop and GameStarter whether to spawn or to fill.
    /// </summary>
    GameObject _NewJS;

    /// <summary>
    /// Every registered JS root. Its Count is the live JS number used by saving, loading, cleanup
    /// and statistics.
    /// </summary>
    [SerializeField]
    List<js5Root> _ActiveJS=new List<js5Root>();

    //JSBoxの関連
    [SerializeField]
    GameObject _JSBoxPrefab;
    [SerializeField]
    JSBOXScript _JSBoxScript;
    [SerializeField]
    bool _ExistJSBox=false;

    /// <summary>
    /// Cycling counter behind GetVerNo.
    /// </summary>
    int _VarNo;

    /// <summary>
    /// Increased by Update every frame, even while WorldPause is set.
    /// </summary>
    public float WorldTime
    {
        get { return _WorldTime; }
        set { _WorldTime = value; }
    }

    public bool WorldPause
    {
        get { return _WorldPause; }
        set { _WorldPause = value; }
    }


    #region Getter/Setter

    public float GR_GameTime
    {
        get { return _GameResults.gameTime; }
        set { _GameResults.gameTime = value; }
    }
    public int GR_WellcomJS
    {
        get { return _GameResults.wellcomeJS; }
        set { _GameResults.wellcomeJS = value; }
    }
    public int GR_PakinJS
    {
        get { return _GameResults.pakinJS; }
        set { _GameResults.pakinJS = value; }
    }
    public int GR_GoodbyJS
    {
        get { return _GameResults.goodbyJS; }
        set { _GameResults.goodbyJS = value; }
    }
    public int GR_GivenFoods
    {
        get { return _GameResults.givenFoods; }
        set { _GameResults.givenFoods = value; }
    }
    public int GR_GivenKonpeito
    {
        get { return _GameResults.givenKonpeito; }
        set { _GameResults.givenKonpeito = value; }
    }
    public int GR_GivenDDNP
    {
        get { return _GameResults.givenDDNP; }
        set { _GameResults.givenDDNP = value; }
    }
    public bool GR_UnlockDDNP
    {
        get { return _GameResults.unlockDDNP; }
        set { _GameResults.unlockDDNP = value; }
    }
    public bool GR_UnlockKonpeito
    {
        get { return _GameResults.unlockKonpeito; }
        set { _GameResults.unlockKonpeito = value; }
    }
    public int GR_PunchCnt
    {
        get { return _GameResults.punchCnt; }
        set { _GameResults.punchCnt = value; }
    }
    public int GR_KickCnt
    {
        get { return _GameResults.kickCnt; }
        set { _GameResults.kickCnt = value; }
    }
    public int GR_DekopinCnt
    {
        get { return _GameResults.dekopinCnt; }
        set { _GameResults.dekopinCnt = value; }
    }
    public int GR_PickupCnt
    {
        get { return _GameResults.pickupCnt; }
        set { _GameResults.pickupCnt = value; }
    }
    public int GR_BallAttackCnt
    {
        get { return _GameResults.ballAttackCnt; }
        set { _GameResults.ballAttackCnt = value; }
    }
    public int GR_HairFrontPluckCnt
    {
        get { return _GameResults.hairFrontPluckCnt; }
        set { _GameResults.hairFrontPluckCnt = value; }
    }
    public int GR_HairBackPluckCnt
    {
        get { return _GameResults.hairBackPluckCnt; }
        set { _GameResults.hairBackPluckCnt = value; }
    }
    public int GR_FlushToilet
    {
        get { return _GameResults.flushToilet; }
        set { _GameResults.flushToilet = value; }
    }


    public int GR_FlushLivingJS
    {
        get { return _GameResults.flushLivingJS; }
        set { _GameResults.flushLivingJS = value; }
    }

    public int GR_FlushKilledJS
    {
        get { return _GameResults.flushKilledJS; }
        set { _GameResults.flushKilledJS = value; }
    }

    public int GR_maxBenkiJS
    {
        get { return _GameResults.maxBenkiJS; }
        set { _GameResults.maxBenkiJS = value; }
    }

    public int GR_maxTankJS
    {
        get { return _GameResults.maxTankJS; }
        set { _GameResults.maxTankJS = value; }
    }

    public int GR_tmpCurTankJS
    {
        get { return _GameResults.currentTankJS; }
        set { _GameResults.currentTankJS = value; }
    }

    public int GR_maxExistJS
    {
        get { return _GameResults.maxExistJSCnt; }
        set { _GameResults.maxExistJSCnt = value; }
    }

    public int GR_tmpCurExistJS
    {
        get { return _GameResults.currentExistJS; }
        set { _GameResults.currentExistJS = value; }
    }

    public float GR_MaxLivingJSTime
    {
        get { return _GameResults.maxLivingJSTime; }
        set { _GameResults.maxLivingJSTime = value; }
    }

    public float GR_MinLivingJSTime
    {
        get { return _GameResults.minLivingJSTime; }
        set { _GameResults.minLivingJSTime = value; }
    }

    public int GR_ScreenShotCnt
    {
        get { return _GameResults.screenShotCnt; }
        set { _GameResults.screenShotCnt = value; }
    }

    public float GR_MasterVol
    {
        get { return _GameResults.masterVol; }
        set { _GameResults.masterVol = value; }
    }

    public float GR_VoiceVol
    {
        get { return _GameResults.voiceVol; }
        set { _GameResults.voiceVol = value; }
    }
    public float GR_SEVol
    {
        get { return _GameResults.seVol; }
        set { _GameResults.seVol = value; }
    }
    public float GR_EnvVol
    {
        get { return _GameResults.envVol; }
        set { _GameResults.envVol = value; }
    }
    public int GR_AntiAliasLevel
    {
        get { return _GameResults.antialiasLevel; }
        set { _GameResults.antialiasLevel = value; }
    }
    public int GR_TextureLevel
    {
        get { return _GameResults.textureLevel; }
        set { _GameResults.textureLevel = value; }
    }
    public ShadowResolution GR_ShadowLevel
    {
        get { return _GameResults.shadowLevel; }
        set { _GameResults.shadowLevel = value; }
    }
    public JSFieldObjectMaxCnt GR_ViewObjectLevel
    {
        get { return _GameResults.viewobjectLevel; }
        set { _GameResults.viewobjectLevel = value; }
    }
    public bool GR_PrintFPS
    {
        get { return _GameResults.printFPS; }
        set { _GameResults.printFPS = value; }
    }
    public bool GR_MouseUnlock{
        get { return _GameResults.mouseUnlock; }
        set { _GameResults.mouseUnlock = value; }
    }
    public int GR_SelectedPickpart
    {
        get { return _GameResults.selectedPickpart; }
        set { _GameResults.selectedPickpart = value; }
    }

    /// <summary>
    /// Reads the settings file, which holds a SystemHeader record followed by a GameResults record.
    /// When the file is absent, too short, from another game or system version, or has an
    /// unreadable results record, it falls back to default settings.
    /// </summary>
    private void InitGR()
    {
        bool invalid = false;

        if (SysFileExists)
        {
            // Files shorter than the combined length of the two version strings are treated as
            // invalid without being opened.
            if (InvalidFileChecker(_SystemFilePath, _GameVersion.Length + _SysFileVersion.Length))
            {
                file = File.Open(_SystemFilePath, FileMode.Open);
                bf = new BinaryFormatter();
                string json;
                // A corrupt file reads as an empty header, so it takes the invalid path below.
                try { json = DecryptLoad(file, bf); } catch (System.Exception) { json = "{}"; }

                SystemHeader header = new SystemHeader();
                JsonUtility.FromJsonOverwrite(json, header);

                //危険なデータのチェック
                if (header.gameVersion == _GameVersion && header.systemVersion == _SysFileVersion)
                {
                    //問題ないバージョン。

                    //ゲーム関連のデータを読み込み
                    try { json = DecryptLoad(file, bf); } catch (System.Exception) { json = "{}"; invalid = true; }
                    // FromJsonOverwrite only changes the fields present in the JSON. Fields
                    // missing from an older record keep their in-memory values.
                    JsonUtility.FromJsonOverwrite(json, _GameResults);
                    file.Close();

                    //DDNPのユーザー
                    if (GR_UnlockDDNP)
                    {
                        // A save that has already unlocked DDNP turns the poster gimmick on right
                        // away at startup.
                        PosterGimicDDNP ddnp = GameObject.Find("DDNPoster").GetComponent<PosterGimicDDNP>();
                        if (ddnp)
                        {
                            ddnp.EnableDDNP();
                        }
                    }

                }
                else
                {
                    //ゲームのバージョンが違うので削除されたデータをつかうことになるからリセットしよう！
                    invalid = true;
                    file.Close();
                }
            }
            else
            {
                //ファイルの容量がおかしい。
                invalid = true;
            }
        }
        // On defaults, the minimum lifetime starts at positive infinity so the first recorded
        // lifetime always becomes the minimum. Konpeito is unlocked, and the quality and volume
        // settings are reset. The other statistics keep whatever values they hold.
        if (invalid || !SysFileExists)
        {
            //データ作る
            GR_MinLivingJSTime = float.PositiveInfinity;
            GR_UnlockKonpeito = true;
            ResetPerform();
        }
    }

    /// <summary>
    /// 今のデータ状態を保存する
    /// </summary>
    private void SaveGameResults()
    {
        // File.Create truncates any existing file. The two records must be written in the same
        // order InitGR reads them: header first, then results.
        file = File.Create(_SystemFilePath);
        bf = new BinaryFormatter();

        SystemHeader header = new SystemHeader();
        header.gameVersion = _GameVersion;
        header.systemVersion = _SysFileVersion;
        string json = JsonUtility.ToJson(header);
        EncriptSave(file, bf, json);

        json = JsonUtility.ToJson(_GameResults);
        EncriptSave(file, bf, json);
        file.Close();
    }

    /// <summary>
    /// Restores full volume on all four channels and the lowest quality settings. The new values
    /// take effect only once InitVolume and InitPerform push them out.
    /// </summary>
    public void ResetPerform()
    {
        GR_MasterVol = 1f;
        GR_VoiceVol = 1f;
        GR_SEVol = 1f;
        GR_EnvVol = 1f;
        GR_AntiAliasLevel = 0;
        GR_TextureLevel = 0;
        GR_ShadowLevel = ShadowResolution.Low;
        GR_ViewObjectLevel = 0;
        GR_PrintFPS = false;
    }

    /// <summary>
    /// Copies the stored quality settings into the system menu. It must run after _GameResults is
    /// loaded, which is why Start defers it through DelaySettings.
    /// </summary>
    public void InitPerform()
    {
        _SysMenu.Antialias = GR_AntiAliasLevel;
        _SysMenu.TextureQuality = GR_TextureLevel;
        _SysMenu.ShadowRes = GR_ShadowLevel;
        _SysMenu.ObjectMaxCnt = GR_ViewObjectLevel;
        _SysMenu.FPSPrint = GR_PrintFPS;
    }

    #endregion

    /// <summary>
    /// Returns true when the file is at least len bytes long, which is the case the callers accept.
    /// For example, with len 10 a 9-byte file returns false.
    /// </summary>
    private bool InvalidFileChecker(string filePath,int len)
    {
        FileInfo finfo = new FileInfo(filePath);
        if(finfo.Length < len)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// セーブデータを暗号化して抜き出し
    /// </summary>
    /// <param name="file"></param>
    /// <param name="bf"></param>
    /// <param name="json"></param>
    private void EncriptSave(FileStream file, BinaryFormatter bf, string json)
    {
        byte[] src = Encoding.UTF8.GetBytes(json);
        string iv_password;
        byte[] encrypt;
        // Each record gets a fresh random IV, which is written in front of the ciphertext so the
        // reader can rebuild the decryptor.
        EncryptAes(src, out iv_password, out encrypt);
        byte[] iv2 = Encoding.UTF8.GetBytes(iv_password);
        // The two Serialize calls produce two separate records in the stream. DecryptLoad must
        // make exactly two Deserialize calls per record to stay aligned.
        bf.Serialize(file, iv2);
        bf.Serialize(file, encrypt);
    }

    /// <summary>
    /// セーブデータをファイルと秘密鍵から読み込んで復号化
    /// </summary>
    /// <param name="file"></param>
    /// <param name="bf"></param>
    /// <returns></returns>
    private string DecryptLoad(FileStream file, BinaryFormatter bf)
    {
        // The binder is set on every call, so it also covers a formatter created elsewhere. Any
        // failure here throws, and every caller turns that into "{}".
        bf.Binder = new ByteArrayOnlyBinder();
        byte[] iv2 = (byte[])bf.Deserialize(file);
        byte[] encrypt = (byte[])bf.Deserialize(file);
        // The IV goes back through UTF-8 exactly as EncryptAes produced it, so the 16 ASCII
        // characters give 16 bytes again.
        string iv_password = Encoding.UTF8.GetString(iv2);
        byte[] data2;
        DecryptAes(encrypt, iv_password, out data2);
        string json = Encoding.UTF8.GetString(data2);

        return json;
    }

    /// <summary>
    /// 全てのJSのデータを保存する
    /// </summary>
    private void SaveAllJS()
    {
        // Runs once per Update while _NowSaving is set. czSaveAndEnd sets that flag and waits for
        // case 3 to clear it.
        if (!_NowSaving) return;

        switch (_SaveStep)
        {
            // Pausing the world and every root first keeps positions fixed while the records are
            // written over several frames.
            case 0:
                //保存準備
                WorldPause = true;//ゲーム終了
                for (int j = 0; j < _ActiveJS.Count; j++) {
                    _ActiveJS[j].RootPause = true;//勝手に動かないように止める
                }

                saveHeader = new SaveDataHeader();
                saveHeader.gameVer = _GameVersion;
                saveHeader.saveVer = _SaveVersion;
                // jscount is fixed here. A JS registered or removed during the save would leave
                // the count out of step with the records written in case 1.
                saveHeader.jscount = _ActiveJS.Count;

                file = File.Create(_SaveFilePath);
                bf = new BinaryFormatter();
                string json = JsonUtility.ToJson(saveHeader);
                EncriptSave(file, bf, json);

                _SaveStep++;
                _SaveJSNo = 0;
                break;
            // One JS per tick, at most every 0.05 s. For example, 10 JS take at least 0.5 s before
            // step 2.
            case 1:
                //各JS保存
                if (_SaveJSNo >= _ActiveJS.Count)
                {
                    _SaveStep++;
                }
                else if(_NextSaveTime < Time.time)
                {
                    // SetCurrentPosAndRot copies the transform into the live manager, so the
                    // position is part of the JSON that follows.
                    _ActiveJS[_SaveJSNo]._Live.SetCurrentPosAndRot();
                    js5LiveMgr live = _ActiveJS[_SaveJSNo]._Live;
                    json = JsonUtility.ToJson(live);
                    EncriptSave(file, bf, json);
                    _NextSaveTime = Time.time + 0.05f;
                    _SaveJSNo++;
                }
                break;
            // Unpauses the JS one tick before the file closes. The world itself stays paused until
            // case 3.
            case 2:
                //保存終わりの処理
                for (int j = 0; j < _ActiveJS.Count; j++)
                {
                    _ActiveJS[j].RootPause = false;
                }
                _SaveStep++;
                break;
            case 3:
                //ゴールする！
                file.Close();
                WorldPause = false;
                _SaveStep = 0;
                _NowSaving = false;
                break;
        }
    }

    /// <summary>
    /// Runs once per Update while _NowLoading is set, which OnContinue sets from the title screen.
    /// It rebuilds the JS population from the save file over many frames and then hands the game
    /// over to GameStarter as a Continue.
    /// </summary>
    private void LoadAndMakeJS()
    {
        if (!_NowLoading) return;

        switch (_LoadStep)
        {
            case 0: 
                //準備
                WorldPause = true;//ゲーム終了
                // File.Open throws if the save file is absent. The title only reaches this after
                // OnContinue.
                file = File.Open(_SaveFilePath,FileMode.Open);
                bf = new BinaryFormatter();
                saveHeader = new SaveDataHeader();
                string json;
                // A corrupt file reads as an empty header and stops the load as another version does.
                try { json = DecryptLoad(file, bf); } catch (System.Exception) { json = "{}"; }
                JsonUtility.FromJsonOverwrite(json, saveHeader);

                // Only the save version is compared here. When it differs, the file is closed and
                // loading stops without changing the world, back on the title's buttons.
                if (saveHeader.saveVer != _SaveVersion)
                {
                    //エラー
                    WorldPause = false;
                    file.Close();
                    _NowLoading = false;
                    _TitleSelect = TitleSelect.none;
                    _TitleCtrl.NowLoading(false);
                    _TitleCtrl.PrintButtons(true);
                }
                else
                {
                    _LoadStep++;
                }
                break;
            // DestroyJS is called on every listed root. The new spawns wait 0.1 s per old JS, so 4
            // old JS give 0.4 s.
            case 1:
                //存在しているJSを削除
                for(int j = 0; j < _ActiveJS.Count; j++)
                {
                    _ActiveJS[j].DestroyJS();
                }
                _NewJS = null;
                _LoadJSNo = 0;
                _NextLoadTime = Time.time + 0.1f * _ActiveJS.Count;
                _LoadStep++;
                break;
            // Each JS takes two ticks. The first instantiates the prefab at the spawn point. The
            // next eligible tick decrypts one record into its live manager, and only then does a
            // 0.2 s gap start.
            case 2:
                if (_LoadJSNo >= saveHeader.jscount)
                {
                    _LoadStep++;
                }
                else if (_NextLoadTime < Time.time)
                {
                    if(_NewJS == null)
                    {
                        _NewJS = Instantiate(_JSPrefab,_SpawnPoint.transform.position,Quaternion.identity);
                    }
                    else
                    {
                        // GetComponent on the instance made one tick earlier. The root's own
                        // start-up has run by then, so _Live is available.
                        js5Root root = _NewJS.GetComponent<js5Root>();
                        //活動を一時停止
                        root.RootPause = true;
                        //データを入力して
                        try { json = DecryptLoad(file, bf); } catch (System.Exception) { json = "{}"; }
                        // A corrupt record becomes "{}", which leaves the prefab's default live
                        // data in place rather than stopping the load.
                        JsonUtility.FromJsonOverwrite(json, root._Live);

                        // RestoreSettings and GetCurrentPosAndRot apply the loaded fields to the
                        // object. Both must come after FromJsonOverwrite.
                        root._Live.RestoreSettings();
                        root._Live.GetCurrentPosAndRot();

                        _NewJS = null;

                        _NextLoadTime = Time.time + 0.2f;
                        _LoadJSNo++;
                    }
                }
                break;
            case 3:
                // This waits, on later ticks, until the active list holds every loaded JS (each
                // registers 0.1 s after it starts) before unpausing them.
                if (_LoadJSNo > _ActiveJS.Count) break;
                // The loop only unpauses the roots, so the order it walks them in does not matter.
                for (int j = _ActiveJS.Count - 1; j >= 0; j--)
                {
                    //お布団に入る。
                    _ActiveJS[j].RootPause = false;

                }
                _LoadStep++;
                break;
            // Case 3 only unpauses, so the file stays open until this tick.
            case 4:
                //ゴールする！
                file.Close();

                // Turns the title choice into Continue, so GameStarter starts play on the next
                // Update.
                if (_TitleSelect == TitleSelect.DataLoad)
                {
                    _TitleSelect = TitleSelect.Continue;
                }
                WorldPause = false;
                _LoadStep = 0;
                _NowLoading = false;
                _TitleCtrl.NowLoading(false);
                _TitleCtrl.PrintButtons(false);
                _TitleCtrl.PrintTitle(false);
                _TitleCtrl.SetAlpha(0.0f);
                break;
        }
    }

    /// <summary>
    /// JSBOXの注射している
    /// </summary>
    /// <param name="sw"></param>
    public void JSBox(bool sw)
    {
        _ExistJSBox = sw;
    }

    /// <summary>
    /// JSBOXの注射しているされているかを検知
    /// </summary>
    /// <returns></returns>
    public bool IsJSBox()
    {
        return _ExistJSBox;
    }

    /// <summary>
    /// Returns the values 1 to 7 and then 0, repeating. For example, at 7 the counter goes to 8,
    /// wraps to 0, and 0 is returned.
    /// </summary>
    public int GetVerNo()
    {
        _VarNo++;
        if (_VarNo > 7)
        {
            _VarNo = 0;
        }
        return _VarNo;
    }

    public int GetJSNum()
    {
        return _ActiveJS.Count;
    }

    /// <summary>
    /// A linear search comparing each root's _transform.gameObject. It returns null for a null
    /// argument or an unregistered object.
    /// </summary>
    public js5Root GetJSRoot(GameObject go)
    {
        if (go == null) return null;
        for (int i = 0; i < _ActiveJS.Count; i++)
        {
            if (_ActiveJS[i]._transform.gameObject == go)
            {
                return _ActiveJS[i];
            }
        }
        return null;
    }

    private int _JSID;

    /// <summary>
    /// JSが存在するJSの群れに所属させる
    /// </summary>
    /// <param name="jsroot"></param>
    public int RegisterJS(js5Root jsroot)
    {
        // Returns -1 for null or for a root already in the list, so a second registration changes
        // neither the counters nor the IDs.
        if (jsroot == null) return -1;

        if (_ActiveJS.Contains(jsroot)) return -1;
        _ActiveJS.Add(jsroot);
        GR_tmpCurExistJS++;

        //最大生存個体数を記録
        if (GR_maxExistJS < GR_tmpCurExistJS)
        {
            GR_maxExistJS = GR_tmpCurExistJS;
        }

        // IDs start at 1 and go up for each registration. They are never reused, even after a JS
        // unregisters.
        _JSID++;
        return _JSID;
    }

    /// <summary>
    /// JSが群れに所属しなくなる。死んだときとか。
    /// </summary>
    /// <param name="jsroot"></param>
    public void UnregisterJS(js5Root jsroot)
    {
        // A root not in the list is ignored, so a second call does not decrease the live count
        // twice.
        if (!_ActiveJS.Contains(jsroot)) return;
        _ActiveJS.Remove(jsroot);
        GR_tmpCurExistJS--;
    }


    #region JS

    /// <summary>
    /// 名前ラベルを貼るか
    /// </summary>
    [SerializeField]
    bool _PrintNameText;

    /// <summary>
    /// おやつを投げる用にコールしたJSの数
    /// </summary>
    [SerializeField]
    float _CallJS;

    public bool PrintNameText
    {
        get { return _PrintNameText; }
        set
        {
            _PrintNameText = value;
        }
    }

    public float CallJS
    {
        get
        {
            return _CallJS;
        }
        set
        {
            _CallJS = value;           
        }
    }
    #endregion

    #region HUD

    [SerializeField]
    js5JISMenu _JSMenu;
    [SerializeField]
    js5SystemMenu _SysMenu;
    [SerializeField]
    js5HUDPanel _HUDPanel;

    bool _JSMenuOpen = false;
    bool _SysMenuOpen = false;
    bool _HUDPanelOpen = false;

    /// <summary>
    /// Applies the stored open state to the system menu at start, which is closed unless changed in
    /// the inspector.
    /// </summary>
    private void InitMenu()
    {
        SysMenu(_SysMenuOpen);
        _HUDPanelOpen = true;
    }


    private void SysMenu(bool sw)
    {
        _SysMenu.gameObject.SetActive(sw);
        _SysMenu.CloseMenu();
        _SysMenuOpen = sw;
    }

    private void HUDPanel(bool sw)
    {
        _HUDPanel.gameObject.SetActive(sw);
        _SysMenuOpen = sw;
    }

    /// <summary>
    /// Forwards the text and optional callback to the HUD info panel.
    /// </summary>
    public void PrintInfo(string infoText, UnityAction callback = null)
    {
        _HUDPanel.PrintInfoPanel(infoText, callback);
    }

    public js5HUDPanel GetHUD()
    {
        return _HUDPanel;
    }

    #endregion

    #region Sound

    /// <summary>
    /// セットアップ時
    /// </summary>
    public void InitVolume()
    {
        // Each setter also writes back into _GameResults and pushes the value to the registered
        // sounds. The loaded settings therefore reach every sound that has registered by the time
        // DelaySettings runs.
        MasterVolume = GR_MasterVol;
        VoiceVolume = GR_VoiceVol;
        SEVolume = GR_SEVol;
        EnVolume = GR_EnvVol;
    }

    float _MasterVolume = 1.0f;
    float _VoiceVolume = 1.0f;
    float _SEVolume = 1.0f;
    float _EnVolume = 1.0f;

    /// <summary>
    /// Sounds registered per channel. Destroyed entries compare equal to null under Unity's null
    /// check and are removed the next time that channel's volume is set.
    /// </summary>
    List<js5Sound> _Voices = new List<js5Sound>();
    List<js5Sound> _Ses = new List<js5Sound>();
    List<js5Sound> _Envs = new List<js5Sound>();

    /// <summary>
    /// マスターボリューム
    /// </summary>
    public float MasterVolume
    {
        get { return _MasterVolume; }
        set
        {
            _MasterVolume = value;
            // The master volume acts globally through AudioListener. The other channels are
            // applied to each registered sound.
            AudioListener.volume = _MasterVolume;

            GR_MasterVol = _MasterVolume;
        }
    }
    /// <summary>
    /// ボイスボリューム
    /// </summary>
    public float VoiceVolume
    {
        get { return _VoiceVolume; }
        set
        {
            _VoiceVolume = value;

            GR_VoiceVol = _VoiceVolume;

            // Walks backward so RemoveAt on a destroyed entry does not skip the next one.
            for (int i = _Voices.Count - 1; i >= 0; i--)
            {
                if (_Voices[i] != null)
                {
                    _Voices[i].VoiceVolume = _VoiceVolume;
                }
                else
                {
                    _Voices.RemoveAt(i);
                }
            }
        }
    }
    /// <summary>
    /// エフェクト音
    /// </summary>
    public float SEVolume
    {
        get { return _SEVolume; }
        set
        {
            _SEVolume = value;

            GR_SEVol = _SEVolume;

            for (int i = _Ses.Count - 1; i >= 0; i--)
            {
                if (_Ses[i] != null)
                {
                    _Ses[i].EffectVolume = _SEVolume;
                }
                else
                {
                    _Ses.RemoveAt(i);
                }
            }
        }
    }
    /// <summary>
    /// 環境音
    /// </summary>
    public float EnVolume
    {
        get { return _EnVolume; }
        set
        {
            _EnVolume = value;

            GR_EnvVol = EnVolume;

            for (int i = _Envs.Count - 1; i >= 0; i--)
            {
                if (_Envs[i] != null)
                {
                    _Envs[i].EnvVolume = _EnVolume;
                }
                else
                {
                    _Envs.RemoveAt(i);
                }
            }
        }
    }


    /// <summary>
    /// Adds when add is true and the sound is not yet listed, and removes when add is false and it
    /// is. Every other combination, and null, does nothing.
    /// </summary>
    public void RegisterVoice(js5Sound snd, bool add)
    {
        if (snd == null) return;
        int idx = _Voices.IndexOf(snd);
        if (idx >= 0)
        {
            if (!add) _Voices.RemoveAt(idx);
        }
        else
        {
            if (add) _Voices.Add(snd);
        }

    }

    public void RegisterSE(js5Sound snd, bool add)
    {
        if (snd == null) return;
        int idx = _Ses.IndexOf(snd);
        if (idx >= 0)
        {
            if (!add) _Ses.RemoveAt(idx);
        }
        else
        {
            if (add) _Ses.Add(snd);
        }
    }

    public void RegisterEnv(js5Sound snd, bool add)
    {
        if (snd == null) return;
        int idx = _Envs.IndexOf(snd);
        if (idx >= 0)
        {
            if (!add) _Envs.RemoveAt(idx);
        }
        else
        {
            if (add)
            {
                // Unlike voice and SE, an environment sound receives the current volume at once
                // when added. Start relies on this when it registers the world's own sound.
                snd.EnvVolume = EnVolume;
                _Envs.Add(snd);
            }
        }
    }
    #endregion

    #region 移動関係

    /// <summary>
    /// JSを持っていたら本体
    /// </summary>
    js5Root _HangedJS;
    [SerializeField]
    GameObject[] _TransPoint;
    string[] _TransPointNames;
    Vector3[] _TransPointLookAt;
    [SerializeField]
    Collider[] _Walls;
    [SerializeField]
    js5HangTargetMover _Mover;

    /// <summary>
    /// エリアが変わったら一度ワールドに来る。
    /// </summary>
    /// <returns></returns>
    public js5Root HandedJS{
        get { return _HangedJS; }
        set { _HangedJS = value; }
    }

    /// <summary>
    /// Each transport point's name must contain an underscore. The part after the first underscore
    /// becomes the area key, so a point named A_ROOM is reached by TransportTo("ROOM").
    /// </summary>
    private void InitTransPoint()
    {
        _TransPointNames = new string[_TransPoint.Length];
        _TransPointLookAt = new Vector3[_TransPoint.Length];
        for(int i = 0; i < _TransPointNames.Length; i++)
        {
            string[] name = _TransPoint[i].name.Split('_');
            _TransPointNames[i] = name[1];
            // One unit in front of the point, in the direction it faces.
            _TransPointLookAt[i] = _TransPoint[i].transform.position + _TransPoint[i].transform.forward;
        }
    }

    /// <summary>
    /// Starts the transport for the first point whose key matches. An unknown name does nothing.
    /// </summary>
    public void TransportTo(string areaName)
    {
        for(int i = 0; i < _TransPointNames.Length; i++)
        {
            if(_TransPointNames[i] == areaName)
            {
                StartCoroutine(cxTransportTo(i));
                return;
            }
        }
    }

    /// <summary>
    /// Fades the title panel in, moves the player, and waits if the player holds a JS. It then
    /// restores the walls and the follow delay and fades back out.
    /// </summary>
    IEnumerator cxTransportTo(int idx)
    {
        _Sound.PlayEffect(0, js5SndMap.EffectMap.SE02_eat_konpeito,0f,0f);//konpeito

        yield return StartCoroutine(_TitleCtrl.cxSetAlpha(1.0f));

        
        // Voice and SE volumes are saved here and assigned back afterwards, so every registered
        // sound gets its setter called again once the player is in the new area.
        float voiceVol = VoiceVolume;
        float seVol = SEVolume;

        _PlayerArea = _TransPointNames[idx];

        string areaName = string.Empty;
        if(HandedJS != null)
        {
            // The area the held JS is in before the move. After it is moved, the loop below waits
            // until its position maps to a different, non-empty field.
            areaName = HandedJS._Sensor.MyArea.name;
        }

        // The first two walls and the mover's follow delay are turned off during the move, then
        // turned back on after the held JS arrives.
        _Walls[0].enabled =false;
        _Walls[1].enabled = false;
        _Mover.ChaseDelayEnabled(false);
        _Player.transform.position = _TransPoint[idx].transform.position;

        if (HandedJS != null)
        {
            while (true)
            {
                // Yields a frame on each pass. If the held JS never reaches another named field,
                // the coroutine keeps waiting and the walls stay off.
                yield return null;
                string newArea = GetField(HandedJS._transform.position).name;
                if (areaName != newArea && newArea != string.Empty)
                {
                    break;
                }
            }
        }
        

        _Walls[0].enabled = true;
        _Walls[1].enabled =  true;
        _Mover.ChaseDelayEnabled(true);

        VoiceVolume = voiceVol;
        SEVolume = seVol;

        yield return new WaitForSeconds(0.1f);
        _Sound.PlayEffect(0, js5SndMap.EffectMap.SE03_stake_eat, 0f, 0f);
        yield return StartCoroutine(_TitleCtrl.cxSetAlpha(0.0f));
    }

    /// <summary>
    /// 位置の保存用。ゲーム上にて四角い区域を定義する
    /// </summary>
    [System.Serializable]
    public struct GameField
    {
        public string name;
        public Rect rect;
        public float maxRange;
        public float height; 
    }
    public GameField[] _GameFields;
    int _findIdx;
    Vector2 _myPos2 = default(Vector2);

    /// <summary>
    /// Projects the position onto the x/z plane and picks, among all containing rectangles, the one
    /// with the greatest height. On equal heights the earlier field wins. When none contains the
    /// point, it returns a field whose name is an empty string.
    /// </summary>
    public GameField GetField(Vector3 myPos)
    {
        _findIdx = -1;
        _myPos2.x = myPos.x;
        _myPos2.y = myPos.z;
        for(int i = 0; i < _GameFields.Length; i++)
        {
            if (_GameFields[i].rect.Contains(_myPos2))
            {
                if(_findIdx < 0)
                {
                    _findIdx = i;
                }else
                {
                    // With a floor at height 0 and a shelf at height 0.8 both containing the
                    // point, the shelf is returned.
                    if(_GameFields[_findIdx].height < _GameFields[i].height)
                    {
                        _findIdx = i;
                    }
                }
            }
        }
        if(_findIdx == -1)
        {
            return new GameField { name = string.Empty };
        }
        return _GameFields[_findIdx];
    }


    /// <summary>
    /// 座標を修正して返す
    /// </summary>
    /// <param name="areaName"></param>
    /// <param name="myPos"></param>
    /// <returns></returns>
    public Vector3 FixOutOfArea(string areaName,Vector3 myPos)
    {
        // A name that matches no field gives a default field with a zero-size rect at the origin.
        // The result then collapses to x 0, z 0, height 0.
        GameField field = GetField(areaName);
        Vector2 actPos = new Vector2(myPos.x, myPos.z);
        // A point outside is pulled back to one tenth of the rect's size inside the edge it
        // crossed. For example, with x spanning 0 to 10, x 12 becomes 9 and x -3 becomes 1.
        if (!field.rect.Contains(actPos))
        {
            //オーバー関係なく入れていいように修正
            if (field.rect.xMax < actPos.x)
            {
                actPos.x = field.rect.xMax - field.rect.size.x / 10f;
            }
            if (field.rect.xMin > actPos.x)
            {
                actPos.x = field.rect.xMin + field.rect.size.x / 10f;
            }

            if (field.rect.yMax < actPos.y)
            {
                actPos.y = field.rect.yMax - field.rect.size.y / 10f;
            }
            if (field.rect.yMin > actPos.y)
            {
                actPos.y = field.rect.yMin + field.rect.size.y / 10f;
            }

        }
        // The returned y is always the field's top height, whether or not the point was moved.
        return new Vector3(actPos.x, field.height, actPos.y);
    }

    /// <summary>
    /// 指定エリア内に存在しているかどうか
    /// </summary>
    /// <param name="worldName"></param>
    /// <param name="myPos"></param>
    /// <returns></returns>
    public bool IsinRect(string worldName, Vector3 myPos)
    {
        // True when the highest field containing the position has exactly this name.
        if(GetField(myPos).name == worldName)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 引数の名前を渡して、
    /// もしその名前をもったグランドが見つかったら
    /// そのグランドの情報を返す
    /// なかったら名前空っぽのグランドを返す
    /// </summary>
    /// <param name="worldName"></param>
    /// <returns></returns>
    public GameField GetField(string worldName)
    {
        // Returns the first field with the name. Unlike the position overload, a miss returns
        // default, whose name is null.
        for(int i = 0; i < _GameFields.Length; i++)
        {
            if (_GameFields[i].name == worldName) {
                return _GameFields[i];
            }
        }
        return default(GameField);
    }
    /// <summary>
    /// An index out of range returns default instead of throwing.
    /// </summary>
    public GameField GetField(int fieldIdx)
    {
        if(fieldIdx<0 || fieldIdx >= _GameFields.Length)
        {
            return default(GameField);
        }
        return _GameFields[fieldIdx];
    }

    /// <summary>
    /// 現在のプレイヤーのエリアと私のエリアが同じかどうか調べる
    /// プレイヤーのエリアは現在行ったエリアの名前で決定される。
    /// </summary>
    /// <param name="myArea"></param>
    /// <returns></returns>
    public bool IsPlayerSameRoom(GameField myArea)
    {
        // A JS with no known area, whether the name is null or empty, always counts as near the
        // player.
        if(myArea.name == null || myArea.name == string.Empty)
        {
            return true;
        }

        //居住区にいるJSたちは常にプレイヤーがROOMだったらいけた事にする。
        if(myArea.name == "FLOOR_BASE" || myArea.name == "TANK_BASE")
        {
            // The living area counts as near only while the player's last transport target was
            // ROOM.
            return (PlayerArea == "ROOM" ? true : false);
        }

        //バルコニーは居住区から「素材」への入口が出来ていたら
        //もしくは「素材」への扉が開いている時はプレイヤーが上にいなくても
        //バルコニーのJSはプレイヤーにとってちかくあるとみなす
        if(myArea.name == "BAL_BASE")
        {
            // The balcony counts as near from ROOM only while the sash is open or moving.
            // Otherwise it falls through to the checks below and returns false.
            if (IsOpenSassi || IsMovingSassi)
            {
                return (PlayerArea == "ROOM" ? true : false);
            }
        }

        //トイレは名前の先頭で検知する
        if (myArea.name.StartsWith("WC_"))
        {
            // Any field whose name starts with WC_ counts as near only when the player is in WC.
            return (PlayerArea == "WC" ? true : false);
        }

        return false;
    }

    /// <summary>
    /// 戸の前後を読む材料の移動中フラグ
    /// </summary>
    [SerializeField]
    bool _MovingSassi=false;
    [SerializeField]
    bool _OpenSassi=false;
    /// <summary>
    /// Each setter assigns the voice and SE volumes back to themselves, so every registered sound
    /// gets its volume setter called again after the flag changes.
    /// </summary>
    public bool IsMovingSassi
    {
        get
        {
            return _MovingSassi;
        }
        set
        {
            _MovingSassi = value;
            VoiceVolume = VoiceVolume;
            SEVolume = SEVolume;
        }
    }

    public bool IsOpenSassi
    {
        get
        {
            return _OpenSassi;
        }
        set
        {
            _OpenSassi = value;
            VoiceVolume = VoiceVolume;
            SEVolume = SEVolume;
        }
    }

    [SerializeField]
    GameObject _JSBedPoint;
    [SerializeField]
    GameObject[] _JSBedTurn;

    [SerializeField]
    GameObject _JSToilet;

    [SerializeField]
    GameObject _JSToiletTurnPoint;

    [SerializeField]
    GameObject _BenkiPoint;

    /// <summary>
    /// ベンキ15個専用ポジション
    /// </summary>
    /// <returns></returns>
    public GameObject GetBenkiPoint()
    {
        return _BenkiPoint;
    }

    public Vector3 GetJSBed()
    {
        // One random scalar moves the point along the right-plus-up diagonal. Results lie on a
        // line through the bed point, up to half that diagonal vector either way.
        return _JSBedPoint.transform.position + (_JSBedPoint.transform.right + _JSBedPoint.transform.up) *
            Random.Range(-0.5f, 0.5f);
    }
    public Transform GetJSBedTurnPoint()
    {
        // The integer Random.Range excludes its maximum, so only the first three turn points are
        // ever chosen.
        int v = Random.Range(0, 3);
        return _JSBedTurn[v].transform;
    }

    public Vector3 GetJSToilet()
    {
        // The same single-scalar scatter as the bed, along forward-plus-right.
        return _JSToilet.transform.position+(_JSToilet.transform.forward+ _JSToilet.transform.right )*
            Random.Range(-0.5f, 0.5f);
    }

    public Transform GetJSToiletTurnPoint()
    {
        return _JSToiletTurnPoint.transform;
    }
    #endregion

    #region GameObjects

    /// <summary>
    /// 最大個数なんぼ
    /// </summary>
    [SerializeField]
    JSFieldObjectMaxCnt _ObjectMaxCnt= JSFieldObjectMaxCnt.Low;

    [SerializeField]
    List<GameObject> _UnkoObjects = new List<GameObject>();

    [SerializeField]
    List<GameObject> _FoodObjects = new List<GameObject>();

    int _MaxUnkoNum;
    int _MaxFoodNum;

    public enum JSObjectType
    {
        none=0,
        food=1,
        toy=2,
        unko=3
    }

    /// <summary>
    /// JSFieldObjectLevelの数
    /// </summary>
    public JSFieldObjectMaxCnt ObjectMaxCnt
    {
        get { return _ObjectMaxCnt; }
        set { _ObjectMaxCnt = value; }
    }

    /// <summary>
    /// 配置できるゲームオブジェクトの最大出現数を初期化
    /// </summary>
    private void InitFieldObjects()
    {
        // The enum value is the limit, so Low allows 100, Mid 200 and High 400. It is read once at
        // start, so later changes to ObjectMaxCnt do not change these limits.
        _MaxUnkoNum = _MaxFoodNum = (int)_ObjectMaxCnt;
    }

    /// <summary>
    /// Duplicates are ignored. The oldest entry is dropped only when the count already exceeds the
    /// limit, so with Low the list settles at 101 entries. A dropped entry is only removed from the
    /// list, not destroyed.
    /// </summary>
    public void AddUnkoObject(GameObject go)
    {
        if (_UnkoObjects.Contains(go))
        {
            return;
        }

        if (_UnkoObjects.Count > _MaxUnkoNum)
        {
            //削除して、
            _UnkoObjects.RemoveAt(0);
        }
        //追加する
        _UnkoObjects.Add(go);
    }

    /// <summary>
    /// Same oldest-first trimming as AddUnkoObject, against the food limit.
    /// </summary>
    public void AddFoodObject(GameObject go)
    {
        if (_FoodObjects.Contains(go))
        {
            return;
        }

        if (_FoodObjects.Count > _MaxFoodNum)
        {
            _FoodObjects.RemoveAt(0);
        }
        _FoodObjects.Add(go);
    }

    GameObject _LockonTargetJS;

    public GameObject LockonTargetJS
    {
        get { return _LockonTargetJS; }
        set
        {
            _LockonTargetJS = value;

            // The HUD lock-on display follows the setter, so it must be assigned rather than
            // changed through the field.
            _HUDPanel.PrintLockon(_LockonTargetJS != null ? true : false);
        }
    }
    public bool IsLockon {
        get { return _LockonTargetJS != null; }
    }

    [SerializeField]
    GameObject _ArrowPrefab;
    [SerializeField]
    GameObject _CurrentJS;
    [SerializeField]
    GameObject _CurrentObject;

    [SerializeField]
    js5Root _CurrentJSRoot;

    GameObject _Arrow;
    ArrowCursor _Cursor;

    public GameObject GetCurrentJSGo()
    {
        return _CurrentJS;
    }

    public js5Root GetCurrentJSRoot()
    {
        return _CurrentJSRoot;
    }

    public GameObject GetCurrentObjectGO()
    {
        return _CurrentObject;
    }

    /// <summary>
    /// カメラの真ん中に見えるようにカーソルを貼り付ける。
    /// </summary>
    /// <param name="objectGO"></param>
    public void SetArrowCursor(GameObject objectGO, bool isObject = false)
    {
        //nullの場合は見えず
        if (objectGO == null)
        {
            // A null target keeps the arrow object and only clears its target, then clears all
            // three current selections.
            if (_Arrow != null && _Cursor != null)
            {
                _Cursor._TargetObject = null;
            }

            _CurrentJS = null;
            _CurrentJSRoot = null;
            _CurrentObject = null;
            return;
        }

        //現在の矢印カーソルの位置と被っていたら無視
        if (_Arrow != null)
        {
            // Re-targeting the current JS or object does nothing, which avoids rebuilding the
            // arrow every frame.
            if (_CurrentJS == objectGO || _CurrentObject==objectGO)
            {
                return;
            }
        }

        //現在のものを削除して、新しくNewする。
        if (_Arrow != null)
        {
            // The old arrow is destroyed before the checks below. A rejected JS then leaves no
            // arrow and no selection.
            Destroy(_Arrow);
        }

        // A JS is rejected when it is not near the player by IsPlayerSameRoom, or while it is in
        // any Benki step other than none.
        if (!isObject)
        {
            _CurrentJS = objectGO;
            _CurrentJSRoot = _CurrentJS.GetComponent<js5Root>();
            _CurrentObject = null;
            //同一のあれだったら入れないようになっている
            if (!IsPlayerSameRoom(_CurrentJSRoot._Live.GetMyField(false)))
            {
                _CurrentJS = null;
                _CurrentJSRoot = null;
                return;
            }
            //クルクルしてるのは縫えないように無視
            if (_CurrentJSRoot._Think.GetBenkiStep != Benki.BenkiStep.none)
            {
                _CurrentJS = null;
                _CurrentJSRoot = null;
                return;
            }
        }
        else
        {
            _CurrentJS = null;
            _CurrentJSRoot = null;
            _CurrentObject = objectGO;
        }




        //そして新しく作ります。
        _Arrow = Instantiate(_ArrowPrefab, objectGO.transform.position, Quaternion.identity);
        // The new arrow is placed at the target and told to follow it.
        _Cursor = _Arrow.GetComponent<ArrowCursor>();
        _Cursor._TargetObject = objectGO;
    }
    #endregion

    #region Player
    /// <summary>
    /// プレイヤー関連のゲームオブジェクト
    /// </summary>
    [SerializeField]
    GameObject _Player;
    [SerializeField]
    GameObject _PlayerLower;

    [SerializeField]
    GameObject _LookAtPoint;
    [SerializeField]
    Camera _PlayerCamera;

    [SerializeField]
    string _PlayerArea;
    Vector3 _PlayerInitPos;
    [SerializeField]
    Quaternion _PlayerInitRot;
    [SerializeField]
    Quaternion _CameraInitRot;

    FirstPersonController _FPSC;

    [SerializeField]
    GameObject[] _Grounds;

    /// <summary>
    /// プレイヤーが移動したエリアを認識(位置ではエラーが出る)
    /// </summary>
    public string PlayerArea {
        get { return _PlayerArea; }
        set { _PlayerArea = value; }
    }

    /// <summary>
    /// プレイヤーのゲームオブジェクトへのアクセス
    /// 問い合わせ元の高さが0.4以上であれば頭の位置
    /// それより低い場合は下側の位置を返す
    /// </summary>
    /// <param name="myTransform"></param>
    /// <returns></returns>
    public GameObject GetPlayer(Transform myTransform = null)
    {
        // Callers whose position is at a height of 0.4 or more get the upper player object. Lower
        // callers get the lower one, and a null transform gets the upper one.
        if ((myTransform != null))
        {
            if (myTransform.position.y >= 0.4f)
            {
                return _Player;
            }
            return _PlayerLower;
        }
        return _Player;
    }

    /// <summary>
    /// プレイヤーの向かって会話するために設置されたゲームオブジェクトの添付先
    /// </summary>
    /// <returns></returns>
    public GameObject GetPlayerEye()
    {
        return _LookAtPoint;
    }
    #endregion 

    #region TITLE

    /// <summary>
    /// セーブデータが存在しているかどうか
    /// </summary>
    [SerializeField]
    bool _SaveFileExists = false;

    [SerializeField]
    bool _SysFileExists = false;

    public bool SaveFileExists { get { return _SaveFileExists; } }
    public bool SysFileExists { get { return _SysFileExists; } }

    [SerializeField]
    RectTransform _TitlePanel;
    TitleController _TitleCtrl;

    private enum TitleSelect
    {
        none,
        Start,
        DataLoad,
        Continue,
        Config,
        Config_Open,
        About,
        Playing,
        Terminate
    }

    [SerializeField]
    TitleSelect _TitleSelect = TitleSelect.none;

    [SerializeField]
    bool _SysConfigOn = false;

    /// <summary>
    /// いろんなものの初期配置をランダムにするために配列
    /// </summary>
    [SerializeField]
    GameObject[] _InitialPoint;

    /// <summary>
    /// バージョン表示に使用するテキスト
    /// </summary>
    [SerializeField]
    Text _VersionText;

    private void InitTitle()
    {
        // Substring(2) drops the first two characters, so with the values above the text reads
        // "Game Ver. 5.0.1-0.4(β)" with "System Ver. 0.3" on the next line.
        string versionText = "Game Ver. "+_GameVersion.Substring(2)+"-"+_SaveVersion+"(β)";

        versionText += "\nSystem Ver. " + _SysFileVersion;

        _VersionText.text = versionText;

        _TitleCtrl = _TitlePanel.GetComponent<TitleController>();
        _TitleCtrl.PrintTitle(true);
        _TitleCtrl.PrintButtons(true);

        // _Sound must already be set, which Start does before calling this.
        _Sound.PlayEffect(0, js5SndMap.EffectMap.SE01_eat1, 0f, 0.25f);
    }

    [SerializeField]
    GameObject _BallPrefab;

    int _OnStartCnt;
    int _OnContinueCnt;
    bool _OnExitGame;

    /// <summary>
    /// ゲーム開始
    /// </summary>
    public void OnStart()
    {
        // Title buttons act only from the none state, so a second click while a choice is running
        // is ignored. The count is reported by ExitGame.
        if(_TitleSelect == TitleSelect.none)
        {
            _TitleSelect = TitleSelect.Start;
            _TitleCtrl.PrintButtons(false);
            _TitleCtrl.NowLoading(true);
            _OnStartCnt++;
        }
    }
    /// <summary>
    /// ゲームつづける（セーブデータ読み込み）
    /// </summary>
    public void OnContinue()
    {
        if (_TitleSelect == TitleSelect.none)
        {
            _TitleSelect = TitleSelect.DataLoad;
            _TitleCtrl.PrintButtons(false);
            _TitleCtrl.NowLoading(true);
            // Starts the load state machine on the next Update. It will throw if there is no save
            // file, because case 0 opens it directly.
            _NowLoading = true;
            _OnContinueCnt++;
        }
    }

    /// <summary>
    /// いろんな設定を行う
    /// </summary>
    public void OnConfig()
    {
        if(_TitleSelect == TitleSelect.none)
        {
            _TitleSelect = TitleSelect.Config;
            _SysConfigOn = true;
        }
    }

    /// <summary>
    /// Toggles the system menu on the next Update, from any title state.
    /// </summary>
    public void ButtonOnConfig()
    {
        _SysConfigOn = true;
    }

    /// <summary>
    /// ゲームの説明
    /// </summary>
    public void OnAbout()
    {
        if (_TitleSelect == TitleSelect.none)
        {
            _TitleSelect = TitleSelect.About;
        }
    }


    /// <summary>
    /// ゲームを終了する。
    /// </summary>
    public void OnExitGame()
    {
        _OnExitGame = true;
    }

    /// <summary>
    /// Sends the exit event and the nonzero button counts, then asks the application to quit.
    /// Update calls this every frame while _OnExitGame is set.
    /// </summary>
    private void ExitGame()
    {
        Debug.Log("ExitGame");
        Analytics.CustomEvent("ExitGame");
        string varName = "OnStart";
        int cnt = _OnStartCnt;
        if (cnt > 0)
        {
            Analytics.CustomEvent("MenuButton", new Dictionary<string, object>
            {
                { varName, cnt}
            });
        }
        varName = "OnContinue";
        cnt = _OnContinueCnt;
        if (cnt > 0)
        {
            Analytics.CustomEvent("MenuButton", new Dictionary<string, object>
            {
                { varName, cnt}
            });
        }

        Application.Quit();
    }

    [SerializeField]
    int _StartNum = 1;
    [SerializeField]
    int _StartNumSave = 1;
    public void OnStartNum(Dropdown drop)
    {
        // Dropdown index 0 means one starting JS. The saved copy restores the count after a game
        // ends, because GameStarter counts _StartNum down to 0.
        _StartNum = drop.value + 1;
        _StartNumSave = _StartNum;

    }
    /// <summary>
    /// Confirming starts the save-and-return coroutine. Declining only hides the dialog and leaves
    /// the world running.
    /// </summary>
    public void OnEndDialog(bool end)
    {
        if (end)
        {
            _WorldPause = true;
            StartCoroutine(czSaveAndEnd());
        }
        else
        {
            _HUDPanel.PrintEndDialog = false;
        }
    }
    /// <summary>
    /// Returns from play to the title. It saves all JS, clears the scene, and puts the player and
    /// camera back where Start recorded them.
    /// </summary>
    IEnumerator czSaveAndEnd()
    {
        _TitleSelect = TitleSelect.Terminate;
        _HUDPanel.PrintEndDialog = false;
        _HUDPanel.PrintSavingDialog(true);

        // Waits for a running Delete-key cleanup, so dead JS it is still removing are not written
        // to the save.
        while (_EasyGoodby)
        {
            yield return null;
        }

        //セーブしてから終了。
        //セーブを開始
        _NowSaving = true;
        // SaveAllJS advances one step per Update and clears _NowSaving in its last step.
        while (_NowSaving)
        {
            yield return null;
        }

        if (File.Exists(_SaveFilePath))
        {
            _SaveFileExists = true;
        }

        WorldPause = true;
        _Sound.StopEnv();

        // Removal is spread over frames, one tag per frame, with Destroy taking effect at the end
        // of each.
        CleanAllJS();
        yield return null;
        CleanObjects("UNKO");
        yield return null;
        CleanObjects("FOOD");
        yield return null;
        CleanObjects("TOY");
        yield return null;
        CleanObjects("KONPEITO");
        yield return null;

        _TitleSelect = TitleSelect.none;
        _HUDPanel.PrintSavingDialog(false);
        _TitleCtrl.PrintButtons(true);
        _TitleCtrl.PrintTitle(true);
        _TitleCtrl.SetAlpha(1.0f);
        _FPSC.SetCursorLock(false);

        _StartNum = _StartNumSave;

        // MouseLock is set and then cleared around the player reset, so the controller is locked
        // while position and rotations are written.
        _FPSC.MouseLock = true;

        _Player.transform.position = _PlayerInitPos;
        _Player.transform.localRotation = _PlayerInitRot;
        _PlayerCamera.transform.localRotation = _CameraInitRot;
        LockonTargetJS = null;

        _FPSC.MouseLock = false;
    }


    /// <summary>
    /// Quitting takes two passes. While playing without the end dialog open, the quit is cancelled
    /// and the dialog is shown. Otherwise the first pass cancels and sets _OnExitGame, so the next
    /// Update runs ExitGame and quits again, and only that pass saves the settings file.
    /// </summary>
    private void OnApplicationQuit()
    {
        if(_TitleSelect == TitleSelect.Playing && !_HUDPanel.PrintEndDialog)
        {
            Application.CancelQuit();
            _HUDPanel.PrintEndDialog = true;
            return;
        }

        if (!_OnExitGame)
        {
            Application.CancelQuit();
            _OnExitGame = true;
            return;
        }

        // The settings and statistics are written only here, on the final quit.
        SaveGameResults();
    }
    bool _RunScreenShot=false;
    IEnumerator cxTakeScreenshot()
    {
        // The flag prevents overlapping captures from repeated F12 presses.
        if (_RunScreenShot) yield break;

        _RunScreenShot = true;

        if (_Cursor)
        {
            _Cursor.CursorRenderer(false);
        }

        int mask = Camera.main.cullingMask;
        // Clears the layer bits not set in the constant while the frame is captured, and restores
        // the saved mask afterwards.
        Camera.main.cullingMask = mask & 0x0FFFFFDF;


        // ReadPixels needs the finished frame, so the capture waits for the end of the frame.
        yield return new WaitForEndOfFrame();
        var texture = new Texture2D(Screen.width, Screen.height);
        texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        texture.Apply();

        _Sound.PlayEffect(0, js5SndMap.EffectMap.SE00_step, 0.5f,0f);//screenshot


        byte[] bytes = texture.EncodeToPNG();
        Destroy(texture);
        // The file name ends in a timestamp down to hundredths of a second, so captures in the
        // same hundredth share a name.
        File.WriteAllBytes((_ScreenShotPath + "/techa" +
            System.DateTime.Now.ToString("yyyyMMddHHmmssff") + ".png"), bytes);

        Camera.main.cullingMask = mask;

        if (_Cursor)
        {
            _Cursor.CursorRenderer(true);
        }

        _RunScreenShot = false;

        GR_ScreenShotCnt++;
    }

    bool _EasyGoodby=false;
    /// <summary>
    /// With a JS under the cursor, only that JS is removed, and only if it is dead. With none,
    /// every listed JS is checked from the end, one per frame, and the dead ones are destroyed.
    /// </summary>
    IEnumerator czEasyGoodby()
    {
        if (_EasyGoodby) yield break;

        _EasyGoodby = true;

        if (GetCurrentJSGo())
        {
            if (GetCurrentJSRoot()._Live.LiveStatValue == js5LiveMgr.LiveStat.dead)
            {
                // The wait is 80 percent of the value PlayEffect returns, so the removal lands
                // before the effect ends.
                yield return new WaitForSeconds(_Sound.PlayEffect(0,js5SndMap.EffectMap.SE04_unko_eat,0f,0f)*0.8f);//unko eat
                GetCurrentJSRoot().DestroyJS();
            }
        }
        else
        {

            yield return new WaitForSeconds(_Sound.PlayEffect(0, js5SndMap.EffectMap.SE04_unko_eat, 0f, 0f) * 0.8f);//unko eat

            // Walks backward because DestroyJS may remove the root from _ActiveJS while the loop
            // runs.
            for (int i = _ActiveJS.Count - 1; i >= 0; i--)
            {
                if (_ActiveJS[i]._Live.LiveStatValue == js5LiveMgr.LiveStat.dead)
                {
                    _ActiveJS[i].DestroyJS();
                }

                yield return null;
            }
        }

        _EasyGoodby = false;
    }

    private void CleanAllJS()
    {
        // Backward for the same reason: each DestroyJS may shrink the list.
        for (int j = _ActiveJS.Count - 1; j >= 0; j--)
        {
            _ActiveJS[j].DestroyJS();
        }
    }

    private void CleanObjects(string tagName)
    {
        // Destroys every object carrying the tag. The tag must exist in the project, or
        // FindGameObjectsWithTag throws.
        GameObject[] allObject = GameObject.FindGameObjectsWithTag(tagName);
        for (int i = 0; i < allObject.Length; i++)
        {
            Destroy(allObject[i]);
        }
    }
    #endregion

    /// <summary>
    /// ワールドのSE
    /// </summary>
    js5Sound _Sound;

    public js5Sound GetWorldSoundIF()
    {
        return _Sound;
    }


    // Use this for initialization
    void Start()
    {

        Application.targetFrameRate = 60;
        if (Debug.isDebugBuild)
        {
            Debug.Log("[Development Build.]");
        }else
        {
            Debug.Log("[Release Build.]");
        }


        // The existence flags are set only when the folder already exists. A newly created folder
        // cannot hold either file.
        if (Directory.Exists("SaveData"))
        {
            if (File.Exists(_SystemFilePath))
            {
                _SysFileExists = true;
            }

            if (File.Exists(_SaveFilePath))
            {
                _SaveFileExists = true;
            }

        }
        else
        {
            Directory.CreateDirectory("SaveData");
        }
        if (!Directory.Exists("ScreenShot"))
        {
            Directory.CreateDirectory("ScreenShot");
        }

        _FPSC = _Player.GetComponent<FirstPersonController>();

        // The player and camera pose at start, which czSaveAndEnd restores when a game ends.
        _PlayerInitPos = _Player.transform.position;
        _PlayerInitRot = _Player.transform.localRotation;
        _CameraInitRot = _PlayerCamera.transform.localRotation;

        // The world starts paused and stays so until the save or load steps or the end-of-game
        // code change it.
        WorldPause = true;

        // Each ground renderer becomes one field whose rect is the x/z extent of its bounds and
        // whose height is the top y. The range is a tenth of x size plus z size, so 20 by 10 gives
        // 3.
        _GameFields = new GameField[_Grounds.Length];
        for (int i = 0; i < _Grounds.Length; i++)
        {
            _GameFields[i].name = _Grounds[i].name;
            Renderer renderer = _Grounds[i].GetComponent<Renderer>();
            Vector2 max, min;
            max.x = renderer.bounds.max.x;
            max.y = renderer.bounds.max.z;
            min.x = renderer.bounds.min.x;
            min.y = renderer.bounds.min.z;
            _GameFields[i].rect.max = max;
            _GameFields[i].rect.min = min;
            _GameFields[i].maxRange = (renderer.bounds.size.x + renderer.bounds.size.z) / 10;
            _GameFields[i].height = renderer.bounds.max.y;
        }

        // _Sound must be set before InitTitle, which plays a sound, and registering it here gives
        // it the current environment volume.
        _Sound = GetComponent<js5Sound>();
        RegisterEnv(_Sound, true);


        InitFieldObjects();
        InitTransPoint();

        // InitTitle must follow InitMenu and precede InitGR. InitGR only fills _GameResults, and
        // DelaySettings applies it.
        InitMenu();
        InitTitle();
        InitGR();

        // Volume and quality are applied two frames later, after the other components have started
        // and registered.
        StartCoroutine(DelaySettings());

        _PlayerArea = "ROOM";

        PrintNameText = true;
    }

    /// <summary>
    /// The two yields give other components' Start and first Update time to run before the loaded
    /// settings are pushed to them.
    /// </summary>
    IEnumerator DelaySettings()
    {
        yield return null;
        yield return null;
        InitVolume();
        InitPerform();
    }

    /// <summary>
    /// Runs every Update and acts only in the Start or Continue states. Start spawns the chosen
    /// number of JS one at a time, and Continue begins play right after a load.
    /// </summary>
    private void GameStarter()
    {
        //待機中とクリア時は無視
        if (_TitleSelect == TitleSelect.none || _TitleSelect == TitleSelect.Playing)
        {
            return;
        }


        //JS初期配置
        if (_TitleSelect == TitleSelect.Start)
        {
            _FPSC.SetCursorLock(true);
            //生センベツを出現させる
            if(_NewJS == null)
            {
                // Spawn points are used from index _StartNum - 1 down to 0, so with 3 JS the
                // points at indices 2, 1 and 0 are filled.
                _NewJS=Instantiate(_JSPrefab, _InitialPoint[_StartNum-1].transform.position,Quaternion.identity);
                GR_WellcomJS++;
            }else
            {
                // Until the new JS has registered itself, GetJSRoot returns null and this tick is
                // skipped. The same instance is checked again next frame.
                js5Root root = GetJSRoot(_NewJS);
                if (root == null)
                {
                    return;    
                }

                //活動を一時停止
                root.RootPause = true;
                //生誕したらすぐに入力を行う。
                root._Live.CreateRandomJS();
                // Only a filled JS counts. When the count reaches 0, play begins in the block
                // below.
                _StartNum--;
                _NewJS = null;
            }

            if (_StartNum == 0)
            {
                _TitleSelect = TitleSelect.Playing;
                _TitleCtrl.NowLoading(false);
                _TitleCtrl.PrintButtons(false);
                _TitleCtrl.PrintTitle(false);
                _TitleCtrl.SetAlpha(0.0f);

                //配置したJSたちを始動させる
                for (int j = 0; j < _ActiveJS.Count; j++)
                {
                    _ActiveJS[j].RootPause = false;
                }

                GameObject go = Instantiate(_BallPrefab,Vector3.zero,Quaternion.identity);
                if (go)
                {
                    go.transform.parent = GameObject.Find("F_OBJECT").transform;
                }
                _Sound.PlayEnv(0,EnVolume,true);
            }

        }else
        if(_TitleSelect == TitleSelect.Continue)
        {
            // A load has already built the JS, so play starts at once with the ball and the
            // environment loop.
            _FPSC.SetCursorLock(true);
            //生本つづける　
            _TitleSelect = TitleSelect.Playing;
            GameObject go = Instantiate(_BallPrefab, Vector3.zero, Quaternion.identity);
            if (go)
            {
                go.transform.parent = GameObject.Find("F_OBJECT").transform;
            }
            _Sound.PlayEnv(0, EnVolume, true);

        }
    }

    // Update is called once per frame
    void Update()
    {
        // Runs before the key handling and the save and load steps, so a Continue set by load step
        // 4 starts play on the next frame.
        GameStarter();

        // F3 works only in Config_Open or in play, so on the title screen the menu is opened
        // through OnConfig.
        if (Input.GetKeyDown(KeyCode.F3))
        {
            if (_TitleSelect == TitleSelect.Config_Open || _TitleSelect == TitleSelect.Playing)
            {
                _SysConfigOn = true;
            }
        }

        // Each request flips the menu once. The cursor is unlocked while the menu is open and
        // locked when it closes.
        if (_SysConfigOn)
        {
            _SysMenuOpen = !_SysMenuOpen;
            _SysMenu.gameObject.SetActive(_SysMenuOpen);
            if (_SysMenuOpen)
            {
                _SysMenu.OpenMenu();
                _FPSC.SetCursorLock(false);
            }
            else
            {
                _FPSC.SetCursorLock(true);
                _SysMenu.CloseMenu();
            }


            // Config_Open is checked before Config, so one toggle moves the title state one step.
            // Opening from Config hides the title, and the next toggle closes the menu and shows
            // the buttons again.
            if (_TitleSelect == TitleSelect.Config_Open)
            {
                _TitleCtrl.PrintButtons(true);
                _TitleCtrl.PrintTitle(true);
                _TitleCtrl.SetAlphaDirect(1f);
                _TitleSelect = TitleSelect.none;
                _FPSC.SetCursorLock(false);
            }
            if(_TitleSelect == TitleSelect.Config)
            {
                _TitleCtrl.PrintButtons(false);
                _TitleCtrl.PrintTitle(false);
                _TitleCtrl.SetAlpha(0f);
                _TitleSelect = TitleSelect.Config_Open;
            }
            _SysConfigOn = false;

        }

        //スクリーンショットをとるーん。
        if (Input.GetKeyDown(KeyCode.F12))
        {
            if (_TitleSelect == TitleSelect.Playing)
            {
                StartCoroutine(cxTakeScreenshot());
            }
        }

        if (Input.GetKeyDown(KeyCode.Delete))
        {
            if (_TitleSelect == TitleSelect.Playing)
            {
                StartCoroutine(czEasyGoodby());
            }
        }

        //ゲーム内の時間はずっと経過する
        WorldTime += Time.deltaTime;
        // Play time is saved as the total world time since startup, including time spent on the
        // title screen.
        GR_GameTime = WorldTime;

        // Both state machines are called every frame and return at once unless their flag is set.
        SaveAllJS();

        LoadAndMakeJS();

        if (_OnExitGame)
        {
            ExitGame();
        }

    }


    /// <summary>
    /// The same key is used for both files. For KeySize 256 its UTF-8 form must be exactly 32
    /// bytes.
    /// </summary>
    private static readonly string EncryptKey = "PLACEHOLDER_KEY_32_CHARACTERS___";
    /// <summary>
    /// 16 characters from the ASCII set below give 16 IV bytes, matching the 128-bit block size.
    /// </summary>
    private static readonly int EncryptPasswordCount = 16;

    private static readonly string PasswordChars = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
    private static readonly int PasswordCharsLength = PasswordChars.Length;

    /// <summary>
    /// ソースを暗号化して書き込めるbyte[]で渡す。
    /// </summary>
    /// <param name="src"></param>
    /// <param name="iv"></param>
    /// <param name="dst"></param>
    public static void EncryptAes(byte[] src ,out string iv, out byte[] dst)
    {
        // A fresh IV is drawn on every call and returned to the caller as text, which stores it
        // beside the ciphertext.
        iv = CreatePassword(EncryptPasswordCount);
        dst = null;
        using (RijndaelManaged rijndael = new RijndaelManaged())
        {
            rijndael.Padding = PaddingMode.PKCS7;
            rijndael.Mode = CipherMode.CBC;
            rijndael.KeySize = 256;
            rijndael.BlockSize = 128;

            byte[] key = Encoding.UTF8.GetBytes(EncryptKey);
            byte[] vec = Encoding.UTF8.GetBytes(iv);

            using (ICryptoTransform encryptor = rijndael.CreateEncryptor(key, vec))
            {
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(src, 0, src.Length);
                        // FlushFinalBlock writes the PKCS7 padding, so dst is rounded up to the
                        // next full 16-byte block. A 40-byte source gives 48 bytes, and a 48-byte
                        // source gives 64.
                        csEncrypt.FlushFinalBlock();
                        dst = msEncrypt.ToArray();
                    }
                }
            }
        }
    }

    /// <summary>
    /// 暗号化された文字列を読み込んで渡す。
    /// </summary>
    /// <param name="src"></param>
    /// <param name="iv"></param>
    /// <param name="dst"></param>
    public static void DecryptAes(byte[] src, string iv, out byte[] dst)
    {
        // The output buffer is sized to the ciphertext length, which is always at least the
        // plaintext length once PKCS7 padding is added. It is read until the stream ends and cut to
        // the bytes read.
        dst = new byte[src.Length];

        using (RijndaelManaged rijndael = new RijndaelManaged())
        {
            rijndael.Padding = PaddingMode.PKCS7;
            rijndael.Mode = CipherMode.CBC;
            rijndael.KeySize = 256;
            rijndael.BlockSize = 128;

            byte[] key = Encoding.UTF8.GetBytes(EncryptKey);
            byte[] vec = Encoding.UTF8.GetBytes(iv);

            using (ICryptoTransform decryptor = rijndael.CreateDecryptor(key, vec))
            {
                using (MemoryStream msDecrypt = new MemoryStream(src))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        // Reads until the buffer is full or the stream ends, then trims. For
                        // example, a 48-byte ciphertext of a 40-byte record reads 40 bytes and dst
                        // is resized to 40. A wrong IV or key throws here, and the callers catch
                        // it.
                        System.Array.Resize(ref dst, csDecrypt.ReadAtLeast(dst, dst.Length, false));
                    }
                }
            }
        }
    }

    /// <summary>
    /// 使用する鍵を生成する
    /// 使用する時の文字数指定
    /// </summary>
    /// <param name="count"></param>
    /// <returns></returns>
    public static string CreatePassword(int count)
    {
        // Each random byte is reduced modulo the character count and mapped to a character. For
        // example, byte 200 gives 200 % 62 = 14, which is 'e'. The bytes are consumed from last to
        // first.
        var sb = new StringBuilder(count);
        byte[] randBytes = new byte[count];
        using (var rng = new RNGCryptoServiceProvider())
        {
            rng.GetBytes(randBytes);
        }
        for (var i = count - 1; i >= 0; i--)
        {
            var randIdx = randBytes[i] % PasswordCharsLength;
            var nextPassword = PasswordChars[randIdx];
            sb.Append(nextPassword);
        }

        return sb.ToString();
    }

    /// <summary>
    /// A public static value shared across all instances.
    /// </summary>
    public static int _MaxJSCnt=100;
}
