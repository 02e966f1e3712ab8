/*
 * Builds the whole playable scene in code and then runs its first frame. Build first resets the
 * engine loop, sets script execution orders and the layer collision matrix, and makes the prefabs.
 * It then creates every top-level object through Root, which leaves it inactive and records it in
 * _Roots. After that it adds components and fills their serialized fields with Set, then activates
 * all recorded roots together and steps one frame. Every object and prefab a Set refers to must
 * therefore exist before that final activation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Characters.FirstPerson;
using static JS5Host.Build;

namespace JS5Host
{
	/// <summary>
	/// The game's scene, built in code as the scene file holds it: the world, the player, the
	/// room and the toilet, and the UI with its callbacks wired.
	/// </summary>
	public static class Scene
	{
		/// <summary>
		/// How many creatures the title's start-count dropdown offers (one _InitialPoint each).
		/// </summary>
		public const int MaxStartNum = 5;

		/// <summary>
		/// Every top-level object Build makes, the canvas included, waiting in creation order to be
		/// activated together at the end of Build.
		/// </summary>
		static List<GameObject> _Roots;

		/// <summary>
		/// A null parent makes the object top-level, and tag may stay null for untagged objects.
		/// </summary>
		static GameObject Root(string name, float x = 0f, float y = 0f, float z = 0f, string tag = null)
		{
			GameObject go = Go(name, null, x, y, z, tag);
			go.SetActive(false);	// activated once filled, so Awake sees the fields set
			_Roots.Add(go);
			return go;
		}

		/// <summary>
		/// A ground: tagged GROUND, renderer bounds for the field, a box to stand on; the top is
		/// at the object's y.
		/// </summary>
		static GameObject Ground(string name, float x0, float x1, float z0, float z1, float top)
		{
			// The object sits at the middle of the rectangle, so FLOOR_BASE (-3 to 3 by -3 to 3)
			// is centered at (0, 0, 0) with a 6 by 6 box, and TANK_BASE (1.8 to 3 by -3 to -1.8)
			// is centered at (2.4, 0.05, -2.4) with a 1.2 by 1.2 box.
			GameObject go = Root(name, (x0 + x1) / 2f, top, (z0 + z1) / 2f, "GROUND");
			// The box is 0.1 thick and offset down by half of that, so its top face lies exactly
			// at y = top.
			Vector3 size = new Vector3(x1 - x0, 0.1f, z1 - z0), center = new Vector3(0f, -0.05f, 0f);
			Shape(go, center, size);
			Box(go, center, size);
			return go;
		}

		static GameObject Trigger(string name, string tag, float x, float y, float z, float sx, float sy, float sz)
		{
			GameObject go = Root(name, x, y, z, tag);
			// The box is centered on the object, so (x, y, z) is its middle and (sx, sy, sz) its
			// full size; WALL_N, for example, reaches from y 0 to 0.5.
			Box(go, Vector3.zero, new Vector3(sx, sy, sz), true);
			return go;
		}

		/// <summary>
		/// A solid wall from 0.5 below the floor to 3.5 above it (into the ceiling): a box collider without a rigidbody.
		/// </summary>
		static GameObject Wall(string name, float x, float z, float sx, float sz)
		{
			GameObject go = Root(name, x, 1.5f, z);
			// sx and sz are full thicknesses; Wall_ROOM at x 3.1 with width 0.2 spans x 3.0 to
			// 3.2, just outside the floor's edge at 3.
			Box(go, Vector3.zero, new Vector3(sx, 4f, sz));
			return go;
		}

		/// <summary>
		/// Resets the engine, builds the prefabs and the scene, and runs the scene's first frame
		/// (Awake, Start and the first Update), as the player does on loading it.
		/// </summary>
		public static void Build()
		{
			EngineLoop.Reset();
			// Execution orders are set before any component exists: as in Unity, -100 runs the
			// HUD, the system menu and feeding ahead of default scripts each frame, and 100 runs
			// the bone controller after them.
			EngineLoop.SetExecutionOrder(typeof(js5HUDPanel), -100);
			EngineLoop.SetExecutionOrder(typeof(js5SystemMenu), -100);
			EngineLoop.SetExecutionOrder(typeof(js5Feeding), -100);
			EngineLoop.SetExecutionOrder(typeof(js5BoneController), 100);
			// Layer collision matrix: the player's sensor layers 10, 16 and 17 touch only the creatures' GhostClient layer 8.
			foreach (int layer in new[] { 10, 16, 17 }) {
				// Ignoring is true for every layer but 8, so layer 10 against layer 0 is ignored
				// and layer 10 against 8 is not; i also reaches 10, 16 and 17 themselves, so the
				// sensors ignore one another.
				for (int i = 0; i < 32; i++) { Physics.IgnoreLayerCollision(layer, i, i != 8); }
			}
			// Must come before any Prefabs member is used below, such as Sound, Skeleton, JS or
			// JSBox.
			Prefabs.Make();
			// Made after the prefabs, so prefab objects are never recorded here and the final
			// activation loop leaves them as they are.
			_Roots = new List<GameObject>();

			// ---- the world ----
			GameObject world = Root("GameWorld");
			Prefabs.Sound(world, false, true);
			// Benki looks up both js5World and js5PlayerInput on the object named GameWorld, so
			// the two stay together on this root under that name.
			js5World w = Add<js5World>(world);
			js5PlayerInput input = Add<js5PlayerInput>(world);

			// ---- the player ----
			GameObject player = Root("Player", 0f, 0.9f, -2f, "Player");
			FirstPersonController fpsc = Add<FirstPersonController>(player);
			Body(player, true);
			CapsuleCollider controller = player.AddComponent<CapsuleCollider>();	// the CharacterController's shape, which the posters and boxes sense
			// With the player's center at y 0.9, a height of 1.8 puts the capsule's bottom on the
			// floor top at 0.
			controller.height = 1.8f;
			controller.radius = 0.5f;
			js5Sound playerSound = Prefabs.Sound(player, false);
			js5Player js5player = Add<js5Player>(player);
			GageScript gage = Add<GageScript>(player);
			js5Feeding feeding = Add<js5Feeding>(player);
			GameObject lower = Go("PlayerLower", player, 0f, -0.75f, 0.2f);
			// The camera is 0.6 above the player's center, an eye height of 1.5.
			GameObject cam = Go("FirstPersonCharacter", player, 0f, 0.6f, 0f, "MainCamera");
			Camera camera = cam.AddComponent<Camera>();
			GameObject eye = Go("LookAtPoint", cam);
			GameObject hands = Go("Hands", cam, 0f, -0.35f, 0.45f);
			GameObject rightHand = Go("RightHand", hands, 0.12f, 0f, 0f);
			GameObject leftHand = Go("LeftHand", hands, -0.12f, 0f, 0f);
			HandScript hand = Add<HandScript>(hands);
			GameObject home = Go("Home", cam, 0.1f, -0.3f, 1.1f);	// 1 m and more ahead, so looking down brings it within 0.5 m of the floor: a gentle put-down
			GameObject upper = Go("HangUpperTarget", cam, 0.1f, -0.1f, 0.45f);
			GameObject throwFirst = Go("ThrowFirstPos", cam, 0.15f, -0.45f, 0.3f);
			GameObject throwEnd = Go("ThrowEndPos", cam, 0.1f, -0.2f, 0.7f);
			GameObject sensor = Go("PlayerSensor", cam);
			// Relative to the camera at 1.5, the box's center is at y 0.7 and 1 m ahead, so it
			// reaches from just under the floor up to eye height and from 0.2 to 1.8 m in front.
			Box(sensor, new Vector3(0f, -0.8f, 1f), new Vector3(1.2f, 1.6f, 1.6f), true);
			Body(sensor, true);
			js5PlayerSensor playerSensor = Add<js5PlayerSensor>(sensor);
			Set(playerSensor, "_Player", player);
			Set(playerSensor, "_PlayerSensor", sensor);
			Set(playerSensor, "_CheckCollision", true);
			// The last argument puts each sphere on its sensor layer (10, 16, 17), which the
			// matrix above lets meet only layer 8; all three sit at floor height 0.1 with radii
			// 0.5, 1 and 2 m.
			Sphere(Go("SensorHunting", player, 0f, -0.8f, 0f, "Player", 10), Vector3.zero, 0.5f, true);
			Sphere(Go("SensorNear", player, 0f, -0.8f, 0f, "Player", 16), Vector3.zero, 1f, true);
			Sphere(Go("SensorWide", player, 0f, -0.8f, 0f, "Player", 17), Vector3.zero, 2f, true);
			GameObject hinge = Go("FootHinge", player, 0.1f, -0.3f, 0.1f);
			hinge.transform.localRotation = Quaternion.Euler(0f, -180f, 0f);
			// The foot ends at floor height: 0.9 - 0.3 - 0.6 = 0. The hinge's turn about y leaves
			// that straight-down offset unchanged.
			GameObject foot = Go("Foot", hinge, 0f, -0.6f, 0f);
			foot.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);	// faces the player's forward
			Box(foot, Vector3.zero, new Vector3(0.15f, 0.15f, 0.25f), true);
			Set(Add<js5ForceTrigger>(foot), "_Force", 3f);
			Prefabs.Sound(foot, false);
			Set(js5player, "_FootHinge", hinge);
			Set(js5player, "_Foot", foot);

			// ---- the hand mover and the pluck dummies ----
			GameObject moverGo = Root("HangTargetMover", 0.1f, 1.2f, -1.5f);
			Body(moverGo, true);
			js5HangTargetMover mover = Add<js5HangTargetMover>(moverGo);
			GameObject[] dummies = new GameObject[2];
			for (int i = 0; i < 2; i++) {
				// Both dummies are placed 10 m below the floor, under every ground.
				dummies[i] = Root(i == 0 ? "HairFrontDummy" : "HairBackDummy", 0f, -10f, 0f);
				GameObject rig = Go("rig", dummies[i]);
				Prefabs.Head(Prefabs.Skeleton(rig));
				Set(Add<js5Bone>(dummies[i]), "_BoneTree", rig);
			}
			Set(hand, "_RightHand", rightHand.transform);
			Set(hand, "_LeftHand", leftHand.transform);
			Set(hand, "_Mover", mover);

			// ---- the room, the balcony and the toilet ----
			GameObject[] grounds = {
				Ground("FLOOR_BASE", -3f, 3f, -3f, 3f, 0f),
				Ground("TANK_BASE", 1.8f, 3f, -3f, -1.8f, 0.05f),
				Ground("BAL_BASE", -3f, 3f, 3f, 5.2f, 0f),
				Ground("WC_BASE", 19f, 23f, -1f, 3f, 0f) };
			// The walls round the room and the balcony (the east one faces the WC; the sliding-door wall between them is open
			// 2 m in the middle, where the JS walk) and round the WC (the west one faces the room).
			GameObject[] walls = { Wall("Wall_ROOM", 3.1f, 1.1f, 0.2f, 8.6f), Wall("Wall_WC", 19f, 1f, 0.2f, 4.4f) };
			// Wall_ROOM and Wall_ROOM_W, at z 1.1 with length 8.6, span z -3.2 to 5.4, covering
			// the room (z -3 to 3) and the balcony (3 to 5.2) together.
			Wall("Wall_ROOM_W", -3.1f, 1.1f, 0.2f, 8.6f);
			Wall("Wall_ROOM_S", 0f, -3.1f, 6.4f, 0.2f);
			Wall("Wall_BAL_N", 0f, 5.3f, 6.4f, 0.2f);
			Box(Root("CEILING", 0f, 3f, 1.1f), Vector3.zero, new Vector3(6.4f, 1f, 8.6f));	// over the room and the balcony
			// Each 2 m wall covers x -3 to -1 or 1 to 3, which leaves the opening between x -1 and
			// 1.
			Wall("Wall_SASSI_W", -2f, 3.1f, 2f, 0.2f);
			Wall("Wall_SASSI_E", 2f, 3.1f, 2f, 0.2f);
			Wall("Wall_WC_E", 23.1f, 1f, 0.2f, 4.4f);
			Wall("Wall_WC_N", 21f, 3.1f, 4f, 0.2f);
			Wall("Wall_WC_S", 21f, -1.1f, 4f, 0.2f);
			// These low WALL-tagged triggers lie just inside the solid walls, from 2.7 to 3.0 for
			// the north one, and reach from the floor to 0.5.
			Trigger("WALL_N", "WALL", 0f, 0.25f, 2.85f, 6f, 0.5f, 0.3f);
			Trigger("WALL_S", "WALL", 0f, 0.25f, -2.85f, 6f, 0.5f, 0.3f);
			Trigger("WALL_E", "WALL", 2.85f, 0.25f, 0f, 0.3f, 0.5f, 6f);
			Trigger("WALL_W", "WALL", -2.85f, 0.25f, 0f, 0.3f, 0.5f, 6f);
			// X_ROOM is the player's own start position; X_WC is the middle of the WC floor at the
			// same height.
			GameObject[] transPoints = { Root("X_ROOM", 0f, 0.9f, -2f), Root("X_WC", 21f, 0.9f, 0f) };
			Trigger("GIMIC_WCDoor", "GIMIC", 2.6f, 0.9f, -1.2f, 0.6f, 1.8f, 0.8f);
			Trigger("WC_Door", "GIMIC", 21f, 0.9f, -0.8f, 1f, 1.8f, 0.4f);
			// The water lies under the toilet: same x and z as Benki and BENKI_FALL_POS, 0.1 deep
			// from the floor.
			Trigger("WATER", "WATER", 21f, 0.05f, 2f, 0.4f, 0.1f, 0.4f);
			GameObject benki = Root("Benki", 21f, 0f, 2f);
			Box(benki, new Vector3(0f, 0.9f, 0f), new Vector3(1.2f, 1.8f, 1.2f), true);	// the player at the toilet
			Add<Benki>(benki);
			GameObject benkiPoint = Root("BenkiPoint", 21f, 0f, 1.6f);
			Root("BENKI_FALL_POS", 21f, 0.4f, 2f);
			GameObject bed = Root("JSBed", -2.2f, 0f, -2.2f);
			// The three turn points lie 0.4 m from the bed point along x, along z and along both.
			GameObject[] bedTurn = { Root("JSBedTurn01", -1.8f, 0f, -2.2f), Root("JSBedTurn02", -2.2f, 0f, -1.8f), Root("JSBedTurn03", -1.8f, 0f, -1.8f) };
			GameObject toilet = Root("JSToilet", 2.2f, 0f, 2.2f);
			GameObject toiletTurn = Root("JSToiletTurnPoint", 2.6f, 0f, 2.6f);
			Root("F_OBJECT", 0f, 0f, 0f);
			Root("F_UNKO", 0f, 0f, 0f);
			GameObject foodFolder = Root("F_FOOD", 0f, 0f, 0f);
			GameObject spawn = Root("SpawnPoint", 0f, 0f, 0.5f);
			Root("amzDrop_03", 0f, 0f, 2.7f);
			Root("Bal_OML01", -1.5f, 0f, 4f);
			Root("Bal_OML02", 0f, 0f, 4.5f);
			Root("Bal_OML03", 1.5f, 0f, 4f);
			GameObject[] initial = new GameObject[MaxStartNum];
			float[] ix = { -1f, 1f, 0f, -1f, 1f }, iz = { 0f, 0f, 1f, 1f, -1f };
			// The arrays give InitialPoint01 at (-1, 0, 0) through InitialPoint05 at (1, 0, -1).
			// Raising MaxStartNum needs longer ix and iz, and past 9 the names would read
			// "InitialPoint010".
			for (int i = 0; i < MaxStartNum; i++) { initial[i] = Root("InitialPoint0" + (i + 1), ix[i], 0f, iz[i]); }
			Add<PosterGimicDDNP>(Trigger("DDNPoster", null, -2.95f, 1.2f, 0f, 1.4f, 1.8f, 1.2f));
			GameObject shop = Trigger("SHOP", null, 2.95f, 1.2f, 0.8f, 1.4f, 1.8f, 1.2f);
			Prefabs.Sound(shop, false);
			PosterGimicSHOP shopPoster = Add<PosterGimicSHOP>(shop);
			Set(shopPoster, "_JSBox", Prefabs.JSBox);
			Set(shopPoster, "_DropPoints", new Transform[] { Root("DropPoint01", -1.5f, 1.5f, 1.5f).transform, Root("DropPoint02", 1.5f, 1.5f, -1f).transform });

			// ---- the UI ----
			GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
			// Made directly rather than through Root, with a RectTransform for the UI, but held
			// inactive and recorded in the same way.
			canvas.SetActive(false);
			_Roots.Add(canvas);

			// Title
			GameObject titlePanel = Ui("TitlePanel", canvas, 0f, 0f, 1280f, 720f);
			titlePanel.AddComponent<Image>();
			TitleController titleCtrl = Add<TitleController>(titlePanel);
			GameObject title = Ui("Title", titlePanel);
			Text version = Txt("VersionText", title, "", 0f, -300f);
			GameObject buttons = Ui("Buttons", titlePanel);
			Btn("Start", buttons, "Start", w.OnStart, 0f, 0f);
			Btn("Continue", buttons, "Continue", w.OnContinue, 0f, -40f);
			Btn("Config", buttons, "Config", w.OnConfig, 0f, -80f);
			Btn("About", buttons, "About", w.OnAbout, 0f, -120f);
			Btn("Exit", buttons, "Exit", w.OnExitGame, 0f, -160f);
			GameObject dropGo = Ui("StartNum", buttons, 150f, 0f);
			dropGo.AddComponent<Image>();
			Dropdown drop = dropGo.AddComponent<Dropdown>();
			// The options read "1" to "5", so index v shows the text v + 1; the caption's starting
			// "1" matches index 0.
			for (int i = 1; i <= MaxStartNum; i++) { drop.options.Add(new Dropdown.OptionData(i.ToString())); }
			Text caption = Txt("Label", dropGo, "1");
			// The caption is updated before js5World reads the dropdown, which it is handed whole
			// rather than the index.
			drop.onValueChanged.AddListener(v => { caption.text = drop.options[v].text; w.OnStartNum(drop); });
			GameObject loading = Ui("NowLoading", titlePanel);
			Txt("Text", loading, "Now Loading...");
			// Hidden until TitleController.NowLoading(true) is called.
			loading.SetActive(false);
			Set(titleCtrl, "_Title", title);
			Set(titleCtrl, "_Buttons", buttons);
			Set(titleCtrl, "_NowLoading", loading);

			// System menu
			GameObject sysPanel = Ui("SysPanel", canvas, 0f, 0f, 600f, 500f);
			js5SystemMenu sys = Add<js5SystemMenu>(sysPanel);
			Txt("Title", sysPanel, "Config", 0f, 220f);
			Sld("Antialias", sysPanel, 3f, true, sys.SetAntialias, 180f);
			Sld("TextureQuality", sysPanel, 2f, true, sys.SetTextureQuality, 150f);
			Sld("ShadowQuality", sysPanel, 2f, true, sys.SetShadowQuality, 120f);
			Sld("ObjectCntMax", sysPanel, 2f, true, sys.SetObjectMaxCnt, 90f);
			Sld("VolumeMaster", sysPanel, 1f, false, sys.SetMasterVolume, 60f);
			Sld("VolumeVoice", sysPanel, 1f, false, sys.SetVoiceVolume, 30f);
			Sld("VolumeSE", sysPanel, 1f, false, sys.SetSEVolume, 0f);
			Sld("VolumeEnv", sysPanel, 1f, false, sys.SetEnvVolume, -30f);
			GameObject toggleGo = Ui("FPSToggle", sysPanel, 0f, -60f);
			Toggle fpsToggle = toggleGo.AddComponent<Toggle>();
			Txt("Label", toggleGo, "FPS");
			// The new value is dropped; SetFPSPrint receives the Toggle and reads it.
			fpsToggle.onValueChanged.AddListener(v => sys.SetFPSPrint(fpsToggle));
			Btn("Reset", sysPanel, "Reset", sys.ResetDefault, -100f, -200f);
			// Closing goes through js5World's ButtonOnConfig rather than a method of the menu
			// itself.
			Btn("Close", sysPanel, "Close", w.ButtonOnConfig, 100f, -200f);

			// HUD
			GameObject hud = Ui("HUDPanel", canvas, 0f, 0f, 1280f, 720f);
			js5Sound hudSound = Prefabs.Sound(hud, false);
			js5HUDPanel hudPanel = Add<js5HUDPanel>(hud);
			Text fpsText = Txt("FPSText", hud, "", -560f, 330f);
			Text specialText = Txt("SpecialMenuText", hud, "", 0f, -250f);
			GameObject pie = Ui("Pie", hud, 0f, 0f, 300f, 300f);
			pie.AddComponent<Image>();
			Img("Selected", pie);
			float[] px = { 0f, 0f, 100f, 100f, 100f, 0f, -100f, -100f, -100f }, py = { 0f, 100f, 100f, 0f, -100f, -100f, -100f, 0f, 100f };
			// M0 is the center, and M1 to M8 run clockwise from the top: M1 (0, 100), M2 (100,
			// 100), M3 (100, 0), and on to M8 (-100, 100).
			for (int i = 0; i < 9; i++) { Img("M" + i, pie, px[i], py[i]); }
			GameObject endDialog = Ui("EndDialog", hud, 0f, 0f, 400f, 200f);
			Txt("Text", endDialog, "Save and return to the title?", 0f, 40f);
			Btn("EndYes", endDialog, "Yes", () => w.OnEndDialog(true), -80f, -40f);
			Btn("EndNo", endDialog, "No", () => w.OnEndDialog(false), 80f, -40f);
			GameObject info = Ui("InfoPanel", hud, 0f, -60f, 500f, 80f);
			Text infoText = Txt("InfoText", info, "");
			Text lockon = Txt("LockonText", hud, "LOCK ON", 0f, 100f);
			GameObject liftMenu = Ui("LiftMenu", hud, 500f, 0f, 260f, 400f);
			Text liftText = Txt("LiftText", liftMenu, "");
			GameObject nameDialog = Ui("NameDialog", hud, 0f, 0f, 400f, 120f);
			Txt("Text", nameDialog, "Name", 0f, 30f);
			GameObject nameFieldGo = Ui("NameField", nameDialog, 0f, -20f, 300f, 30f);
			InputField nameField = nameFieldGo.AddComponent<InputField>();
			// The input field shows its text through this child Text.
			nameField.textComponent = Txt("NameText", nameFieldGo, "");
			GameObject saving = Ui("SavingDialog", hud, 0f, 0f, 300f, 80f);
			Txt("Text", saving, "Saving...");
			Image[] selectedIcons = { Img("SelectedIcon0", hud, 560f, -300f), Img("SelectedIcon1", hud, 500f, -300f) };
			Image gageImage = Img("PowerGage", hud, 0f, -200f);
			// Starts hidden; GageScript.GageEnabled shows and hides it by this same active flag.
			gageImage.gameObject.SetActive(false);
			js5JISMenu jsMenu = Add<js5JISMenu>(Ui("JSMenu", hud));

			// ---- serialized references ----
			Sprite[] feedMenu = new Sprite[9], partMenu = new Sprite[9];
			for (int i = 0; i < 9; i++) { feedMenu[i] = i == 3 || i == 7 ? null : Spr("FeedMenu" + i); partMenu[i] = Spr("PartMenu" + i); }	// the feeding pie leaves slots 3 and 7 empty

			// Each Set names its target field by a string, so these strings must track the
			// components' field names.
			Set(w, "_JSPrefab", Prefabs.JS);
			Set(w, "_SpawnPoint", spawn);
			Set(w, "_InitialPoint", initial);
			Set(w, "_BallPrefab", Prefabs.Ball);
			Set(w, "_ArrowPrefab", Prefabs.Arrow);
			Set(w, "_JSBoxPrefab", Prefabs.JSBox);
			// The script is taken from the prefab itself, not from a placed copy.
			Set(w, "_JSBoxScript", Prefabs.JSBox.GetComponent<JSBOXScript>());
			Set(w, "_SysMenu", sys);
			Set(w, "_HUDPanel", hudPanel);
			Set(w, "_JSMenu", jsMenu);
			Set(w, "_TitlePanel", (RectTransform)titlePanel.transform);
			Set(w, "_VersionText", version);
			Set(w, "_Player", player);
			Set(w, "_PlayerLower", lower);
			Set(w, "_LookAtPoint", eye);
			Set(w, "_PlayerCamera", camera);
			Set(w, "_Grounds", grounds);
			Set(w, "_TransPoint", transPoints);
			// Only the two walls between the room and the WC, Wall_ROOM and Wall_WC, are handed
			// over, as colliders.
			Set(w, "_Walls", new Collider[] { walls[0].GetComponent<Collider>(), walls[1].GetComponent<Collider>() });
			Set(w, "_Mover", mover);
			Set(w, "_JSBedPoint", bed);
			Set(w, "_JSBedTurn", bedTurn);
			Set(w, "_JSToilet", toilet);
			Set(w, "_JSToiletTurnPoint", toiletTurn);
			Set(w, "_BenkiPoint", benkiPoint);
			Set(w, "_OpenSassi", true);	// the sliding-door opening between room and balcony is open

			Set(input, "_FPSC", fpsc);
			Set(input, "_HUD", hudPanel);

			Set(gage, "_Gage", gageImage);
			Set(feeding, "_HUDPanel", hudPanel);
			Set(feeding, "_HangTarget", mover);
			Set(feeding, "_Hand", hand);
			Set(feeding, "_FoodFolder", foodFolder.transform);
			Set(feeding, "_MenuImage", feedMenu);
			Set(feeding, "_Foods", Prefabs.Foods);
			Set(feeding, "_FoodNames", new string[] { "food", "konpeito", "DDNP" });

			Set(mover, "_Home", home);
			Set(mover, "_Hands", hand);
			Set(mover, "_Sound", playerSound);
			Set(mover, "_HUDPanel", hudPanel);
			Set(mover, "_MenuImage", partMenu);
			Set(mover, "_PowerGage", gage);
			Set(mover, "_ThorwFirstPos", throwFirst);
			Set(mover, "_ThrowEndPos", throwEnd);
			// Power rises linearly from 0.2 at input 0 to 1 at input 1, so 0.5 gives 0.6.
			Set(mover, "_PowerCurve", AnimationCurve.Linear(0f, 0.2f, 1f, 1f));
			Set(mover, "_HangUpperTarget", upper);
			Set(mover, "_HairFrontDummy", dummies[0]);
			Set(mover, "_HairBackDummy", dummies[1]);
			Set(mover, "_RightHandObject", rightHand);

			Set(hudPanel, "_FPSC", fpsc);
			Set(hudPanel, "_world", w);
			Set(hudPanel, "_FPSText", fpsText);
			Set(hudPanel, "_SpecialMenuText", specialText);
			Set(hudPanel, "_Pie", (RectTransform)pie.transform);
			Set(hudPanel, "_EndDialog", (RectTransform)endDialog.transform);
			Set(hudPanel, "_Sound", hudSound);
			Set(hudPanel, "_Info", (RectTransform)info.transform);
			Set(hudPanel, "_InfoText", infoText);
			Set(hudPanel, "_Lockon", lockon);
			Set(hudPanel, "_LiftText", liftText);
			Set(hudPanel, "_NameDialog", (RectTransform)nameDialog.transform);
			Set(hudPanel, "_NameField", nameField);
			Set(hudPanel, "_SavingDialog", (RectTransform)saving.transform);
			Set(hudPanel, "_LiftMenu", (RectTransform)liftMenu.transform);
			Set(hudPanel, "_SelectedIcon", selectedIcons);

			// A public field, so it is assigned directly rather than through Set.
			sys._world = w;
			Set(sys, "_HUDPanel", hudPanel);
			Set(sys, "_FPSC", fpsc);

			// All roots turn on in the order Root made them, with the canvas last, and only after
			// every field above is filled.
			foreach (GameObject go in _Roots) { go.SetActive(true); }
			EngineLoop.Step();
		}
	}
}
