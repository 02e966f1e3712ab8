/*
 * Builds, as objects with their components and serialized fields, the prefabs the scene refers to:
 * the JS creature and its JSGhost ragdoll, the arrow cursor, the ball, the foods, the unko item
 * and the JSBOX. Make runs them in the order their references need: Ghost and Unko before JS,
 * which stores both, and JS before JSBox, which stores it. Each is opened by Begin as an inactive
 * object, filled, and closed by End, which hands it to EngineLoop.MakePrefab and then activates
 * it. Every Animator state added through State is also kept in StateNames, which Commands.Show
 * matches against the current state.
 */
using System;
using System.Collections.Generic;
using JS5Plus.JS5AICharacterControl;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.AI;
using static JS5Host.Build;

namespace JS5Host
{
	/// <summary>
	/// The prefabs the scene refers to, built as their prefab files hold them.
	/// </summary>
	public static class Prefabs
	{
		/// <summary>
		/// Set by Make and null until it runs; later prefabs read the earlier ones from here.
		/// </summary>
		public static GameObject JS, Ghost, Arrow, Ball, Unko, JSBox;
		public static GameObject[] Foods;

		/// <summary>
		/// Every Animator state the host makes, so that `show` can name the current one.
		/// </summary>
		public static readonly List<string> StateNames = new List<string>();

		/// <summary>
		/// Each becomes an Animator state named with the prefix rig|, for instance rig|Osuwari.
		/// </summary>
		static readonly string[] CreatureStates = {
			"Moving", "Loop", "KyoroKyoro", "idle001", "idle002", "idle003", "idle004",
			"Techu001", "Techu001b", "Techu002", "Techu002b", "Techu003", "Osuwari", "OsuwariCatch", "OsuwariEat",
			"Kaechitee", "NakiStand", "NakiSuwari", "Hizadachi", "KamePP", "AomukeKamePP", "KameJitabata",
			"DownFace", "DownBack", "AomukeNeteru", "AomukeNeteru2", "AomukeNeteru2b", "YokomukiNeteru",
			"Mekuriage", "UnkoPose", "UnkoPP", "PlayGetAndHold", "PlayHoldToShot", "Ojigi" };

		static readonly string[] BoxStates = { "CloseBox", "OpenBoxHalf", "OpenBox", "OpenBox2Half", "OpenBox2" };

		static GameObject Begin(string name, string tag = null)
		{
			GameObject go = Go(name, null, 0f, 0f, 0f, tag);
			go.SetActive(false);	// no Awake while it is being filled
			return go;
		}

		static GameObject End(GameObject go)
		{
			EngineLoop.MakePrefab(go);
			go.SetActive(true);
			return go;
		}

		public static void Make()
		{
			// Starts the list afresh for this run; State then adds each name only once.
			StateNames.Clear();
			Ghost = MakeGhost();
			Unko = MakeUnko();
			JS = MakeJS();
			Arrow = MakeArrow();
			// MakeItem leaves the object open, so the ball gets ToyController before End; the
			// foods and unko are closed inside Food and MakeUnko.
			Ball = MakeItem("ball", "TOY", 0.05f, js5World.JSObjectType.toy, HandScript.RHandPose.nigiri);
			Add<ToyController>(Ball);
			End(Ball);
			Foods = new GameObject[] {
				Food("food", "FOOD", 40f, 10f, 0f),
				Food("konpeito", "KONPEITO", 10f, 30f, 0f),
				Food("DDNP", "FOOD", 20f, 5f, 10f) };
			JSBox = MakeJSBox();
		}

		// ------------------------------------------------------------------
		// The creature
		// ------------------------------------------------------------------

		/// <summary>
		/// A bone: (name, parent, local position).
		/// </summary>
		static GameObject Bone(Dictionary<string, GameObject> bones, string name, string parent, float x, float y, float z)
		{
			// The parent must already be in the dictionary, or the lookup throws
			// KeyNotFoundException, so bones are made parent first; a repeated name replaces the
			// earlier entry.
			GameObject go = Go(name, bones[parent], x, y, z);
			bones[name] = go;
			return go;
		}

		/// <summary>
		/// The body bones both rigs share, so poses copy between them by name.
		/// </summary>
		internal static Dictionary<string, GameObject> Skeleton(GameObject rig)
		{
			Dictionary<string, GameObject> b = new Dictionary<string, GameObject>();
			// rig is listed under its own name so the first bone can name it as parent; MakeGhost
			// skips it through this entry.
			b["rig"] = rig;
			Bone(b, "hips", "rig", 0f, 0.18f, 0f);
			Bone(b, "spine", "hips", 0f, 0.04f, 0f);
			Bone(b, "chest", "spine", 0f, 0.05f, 0f);
			Bone(b, "neck", "chest", 0f, 0.05f, 0f);
			Bone(b, "head", "neck", 0f, 0.04f, 0f);
			foreach (string s in new[] { "L", "R" }) {
				// d mirrors x: hand.L sits at local x -0.05 under forearm.L, hand.R at +0.05.
				float d = s == "L" ? -1f : 1f;
				Bone(b, "shoulder." + s, "chest", 0.03f * d, 0.04f, 0f);
				Bone(b, "upper_arm." + s, "shoulder." + s, 0.03f * d, 0f, 0f);
				Bone(b, "forearm." + s, "upper_arm." + s, 0.05f * d, 0f, 0f);
				Bone(b, "hand." + s, "forearm." + s, 0.05f * d, 0f, 0f);
				Bone(b, "thigh." + s, "hips", 0.04f * d, -0.02f, 0f);
				Bone(b, "shin." + s, "thigh." + s, 0f, -0.08f, 0f);
				Bone(b, "foot." + s, "shin." + s, 0f, -0.07f, 0f);
				Bone(b, "toe." + s, "foot." + s, 0f, -0.01f, 0.03f);
			}
			return b;
		}

		/// <summary>
		/// The head's extra bones: ears, teeth, tongue, hair and the flick point.
		/// </summary>
		internal static void Head(Dictionary<string, GameObject> b)
		{
			foreach (string s in new[] { "L", "R" }) {
				float d = s == "L" ? -1f : 1f;
				Bone(b, "ear." + s, "head", 0.06f * d, 0.08f, 0f);
				Bone(b, "earTop." + s, "ear." + s, 0f, 0.04f, 0f);
				Bone(b, "back_hair01." + s, "head", 0.04f * d, 0.08f, -0.05f);
				// Chains back_hair02 to back_hair04 onto back_hair01, each 0.04 below the one
				// before.
				for (int i = 2; i <= 4; i++) { Bone(b, "back_hair0" + i + "." + s, "back_hair0" + (i - 1) + "." + s, 0f, -0.04f, 0f); }
			}
			Bone(b, "teeth_up", "head", 0f, 0.01f, 0.05f);
			Bone(b, "teeth_down", "head", 0f, -0.01f, 0.05f);
			Bone(b, "bero01", "head", 0f, 0f, 0.04f);
			// bero02 to bero04 follow bero01, each 0.01 further forward.
			for (int i = 2; i <= 4; i++) { Bone(b, "bero0" + i, "bero0" + (i - 1), 0f, 0f, 0.01f); }
			Bone(b, "front_hair01", "head", 0f, 0.1f, 0.05f);
			Bone(b, "front_hair02", "front_hair01", 0f, -0.03f, 0.02f);
			Bone(b, "front_hair03", "front_hair02", 0f, -0.03f, 0f);
			Bone(b, "Dekopin", "head", 0f, 0.06f, 0.08f);
		}

		static readonly string[] FaceMorphs = {
			"blow_Dam.L", "blow_Dam.R", "cheek_Dam.L", "cheek_Dam.R", "eye_Close.L", "eye_Close.R", "eye_Wink.L", "eye_Wink.R",
			"eye_Angry", "eye_Sad", "eye_Afraid", "eye_Pain", "mo_up_Open", "mo_up_Close", "mo_dn_Open", "mo_dn_Close" };

		// Eye type and upper-mouth opening of each js5Face preset, in the enum's order.
		static readonly js5Emotion.EyeType[] FaceEyes = {
			js5Emotion.EyeType.普通, js5Emotion.EyeType.普通, js5Emotion.EyeType.ニコ, js5Emotion.EyeType.悲しみ,
			js5Emotion.EyeType.ニコ, js5Emotion.EyeType.ニコ, js5Emotion.EyeType.ニコ, js5Emotion.EyeType.半閉じ,
			js5Emotion.EyeType.閉じ, js5Emotion.EyeType.閉じ, js5Emotion.EyeType.悲しみ, js5Emotion.EyeType.痛み,
			js5Emotion.EyeType.痛み, js5Emotion.EyeType.痛み, js5Emotion.EyeType.怒り, js5Emotion.EyeType.怒り,
			js5Emotion.EyeType.怒り, js5Emotion.EyeType.ニコ, js5Emotion.EyeType.ニコ, js5Emotion.EyeType.グフフ,
			js5Emotion.EyeType.閉じ, js5Emotion.EyeType.グフフ, js5Emotion.EyeType.オドロキ, js5Emotion.EyeType.半閉じ };
		/// <summary>
		/// Both tables have 24 entries read together by index in MakeJS; faces takes its length
		/// from FaceEyes, so FaceMouth must be at least as long.
		/// </summary>
		static readonly float[] FaceMouth = { 0f, 0f, 0.2f, 0f, 0.8f, 0.5f, 0.2f, 0f, 0f, 0.3f, 0.8f, 0.8f, 0.5f, 0.2f, 0.8f, 0.5f, 0.2f, 0.3f, 0.3f, 0.5f, 0.4f, 0.3f, 0.8f, 0.4f };

		static GameObject MakeJS()
		{
			GameObject root = Begin("JS", "JISSOU");

			// The armature.
			GameObject rig = Go("rig", root);
			Dictionary<string, GameObject> b = Skeleton(rig);
			Head(b);
			b["hips"].tag = "JISSOU";
			Bone(b, "pancon", "hips", 0f, -0.02f, 0f);
			// Turned 180 degrees about y, so its forward axis points backwards.
			Bone(b, "Anal", "hips", 0f, -0.01f, -0.04f).transform.localRotation = Quaternion.Euler(0f, 180f, 0f);

			// The mesh parts (one SkinnedMeshRenderer each, unique names).
			Vector3 c = new Vector3(0f, 0.22f, 0f), s = new Vector3(0.2f, 0.44f, 0.16f);
			// Every part shares one box spanning y 0 to 0.44 (center 0.22, height 0.44); only body
			// carries the 16 face blend shapes.
			SkinnedMeshRenderer body = Skin(Go("body", root), BoxMesh("body", c, s, FaceMorphs), "tex_face2", "tex_body");
			Skin(Go("eye", root), BoxMesh("eye", c, s), "lefteye_nh", "righteye_nh");
			Skin(Go("hoho", root), BoxMesh("hoho", c, s), "hoho");
			Skin(Go("hair", root), BoxMesh("hair", c, s), "hair");
			Skin(Go("back_hair", root), BoxMesh("back_hair", c, s), "back_hair");
			string[] costumes = { "zukin", "fuku.002", "kutu", "pants.Normal", "pants.Pancon", "bag", "bag_rope", "ribbonHead" };
			List<js5Material.MaterialList> matList = new List<js5Material.MaterialList>();
			foreach (string part in costumes) {
				// fuku.002 and pants.Pancon get their own blend shapes; the other costumes have
				// none.
				string[] shapes = part == "fuku.002" ? new[] { "skirt_Up", "epron_Up" } : part == "pants.Pancon" ? new[] { "Pancon" } : new string[0];
				GameObject go = Go(part, root);
				Skin(go, BoxMesh(part, c, s, shapes), part + "_01", part + "_02");
				// One js5Material entry per costume, linked to its object, with an empty data
				// list.
				matList.Add(new js5Material.MaterialList { linkGO = go, matsData = new List<js5Material.MaterialData>() });
			}

			// The other children, left out of the parts.
			GameObject objectSensor = Go("ObjectSensor", root);
			Sphere(objectSensor, new Vector3(0f, 0.2f, 0f), 1.5f, true);
			Body(objectSensor, true);	// its own body, so its trigger reaches only the sensor
			Add<js5ObjectSensor>(objectSensor);
			GameObject nameText = Go("NameText", root, 0f, 0.7f, 0f);
			// Commands.Show lists this TextMesh as a label only while its MeshRenderer is enabled.
			nameText.AddComponent<TextMesh>();
			nameText.AddComponent<MeshRenderer>();
			js5NameText label = Add<js5NameText>(nameText);
			GameObject panconSpring = Go("PanconSpring", root);
			js5PanconSpring spring = Add<js5PanconSpring>(panconSpring);
			GameObject ghostClient = Go("GhostClient", root, 0f, 0f, 0f, null, 8);	// its own layer, the only one the player's sensor layers touch
			Sphere(ghostClient, new Vector3(0f, 0.1f, 0f), 0.12f, true);
			Add<js5GhostClient>(ghostClient);
			GameObject marker = Go("moveMarker", root);
			GameObject particle = Go("DDNPParticle", b["hips"]);
			ParticleSystem ps = particle.AddComponent<ParticleSystem>();

			// The root's engine parts.
			Animator anim = root.AddComponent<Animator>();
			// PlayHoldToShot is given length 2 and the other states 1; State also records each
			// name for Commands.Show.
			foreach (string st in CreatureStates) { State(anim, "rig|" + st, st == "PlayHoldToShot" ? 2f : 1f); }
			foreach (string pose in new[] { "Loop", "idle001", "idle002", "idle003", "idle004", "Techu003", "Osuwari" }) {
				// The pose name itself goes with each PoseVoice event as its last argument.
				anim.AddEvent("rig|" + pose, "PoseVoice", 0.3f, pose);
			}
			anim.AddEvent("rig|OsuwariCatch", "CatchFood", 0.5f);
			anim.AddEvent("rig|OsuwariCatch", "CatchFoodEnd", 0.9f);
			anim.AddEvent("rig|PlayGetAndHold", "CatchToy", 0.4f);
			anim.AddEvent("rig|PlayGetAndHold", "CatchToyEnd", 0.9f);
			anim.AddEvent("rig|PlayHoldToShot", "ReleaseToy", 0.5f);
			anim.AddEvent("rig|PlayHoldToShot", "EndToyShot", 0.8f);
			anim.AddEvent("rig|UnkoPose", "UnkoPoseStandby", 0.9f);
			anim.SetLayerWeight(1, 0f);
			anim.SetLayerWeight(2, 1f);
			anim.MapBone(HumanBodyBones.Hips, b["hips"].transform);
			anim.MapBone(HumanBodyBones.Head, b["head"].transform);
			anim.MapBone(HumanBodyBones.LeftFoot, b["foot.L"].transform);
			anim.MapBone(HumanBodyBones.RightFoot, b["foot.R"].transform);
			Body(root, false, 1f);
			// The capsule spans y 0 to 0.4: center 0.2, height 0.4, radius 0.13.
			CapsuleCollider cap = root.AddComponent<CapsuleCollider>();
			cap.center = new Vector3(0f, 0.2f, 0f);
			cap.radius = 0.13f;
			cap.height = 0.4f;
			NavMeshAgent agent = root.AddComponent<NavMeshAgent>();
			agent.speed = 1f;
			agent.stoppingDistance = 0.1f;

			// The scripts, js5Parts before the ones that read it in Start.
			js5Root js5root = Add<js5Root>(root);
			js5Bone bone = Add<js5Bone>(root);
			Set(bone, "_BoneTree", rig);
			js5Parts parts = Add<js5Parts>(root);
			// The six non-mesh children are excepted; DDNPParticle sits under the hips, inside
			// rig, so it is covered along with it.
			Set(parts, "_ExceptGO", new GameObject[] { rig, objectSensor, nameText, panconSpring, ghostClient, marker });
			js5Material mat = Add<js5Material>(root);
			mat._MatList = matList;
			Add<js5Morph>(root);
			js5Emotion emo = Add<js5Emotion>(root);
			Set(emo, "_LeftDeathEye", Mat("lefteye_death"));
			Set(emo, "_RightDeathEye", Mat("righteye_death"));
			// eye must already be a child of root, as made above; Find gives null otherwise and
			// .gameObject then throws.
			Set(emo, "_MyEye", root.transform.Find("eye").gameObject);
			Set(emo, "_NamidaTex", Tex("namida"));
			Set(emo, "_MajiNamidaTex", Tex("majinamida"));
			js5Face face = Add<js5Face>(root);
			// The elements are filled in place in the array, one per preset in the enum's order.
			js5Face.FaceTypeInfo[] faces = new js5Face.FaceTypeInfo[FaceEyes.Length];
			for (int i = 0; i < faces.Length; i++) {
				faces[i].eyeType = FaceEyes[i];
				faces[i].targetBias = 1f;
				faces[i].upOpen = FaceMouth[i];
				// The lower mouth opens half as far: preset 4 gets upOpen 0.8 and dnOpen 0.4.
				faces[i].dnOpen = FaceMouth[i] * 0.5f;
				// Blinking is allowed for every eye type except 閉じ.
				faces[i].mabatakiOK = FaceEyes[i] != js5Emotion.EyeType.閉じ;
			}
			Set(face, "_FaceTypeInfo", faces);
			Add<js5LiveMgr>(root);
			Add<js5BoneController>(root);
			Add<js5Anim>(root);
			js5HLC hlc = Add<js5HLC>(root);
			Set(hlc, "_LookSpeed", 0.2f);
			Set(hlc, "_BackSpeed", 0.3f);
			Add<js5SpotTurn>(root);
			js5HairControl hair = Add<js5HairControl>(root);
			// A CCDIK sits on the first bone of each hair chain; the SpringBones below go on all
			// four back bones per side, eight in all, and on front_hair02 and front_hair03.
			Set(hair, "_BackHairIK_L", b["back_hair01.L"].AddComponent<CCDIK>());
			Set(hair, "_BackHairIK_R", b["back_hair01.R"].AddComponent<CCDIK>());
			Set(hair, "_FrontHairIK", b["front_hair01"].AddComponent<CCDIK>());
			List<SpringBone> back = new List<SpringBone>();
			foreach (string side in new[] { "L", "R" }) {
				for (int i = 1; i <= 4; i++) { back.Add(b["back_hair0" + i + "." + side].AddComponent<SpringBone>()); }
			}
			Set(hair, "_BackHairSpring", back.ToArray());
			Set(hair, "_FrontHairSpring", new SpringBone[] { b["front_hair02"].AddComponent<SpringBone>(), b["front_hair03"].AddComponent<SpringBone>() });
			Add<js5ItemAnim>(root);
			Add<js5Events>(root);
			js5UnkoMgr um = Add<js5UnkoMgr>(root);
			// Needs Unko made already, which Make does before MakeJS.
			Set(um, "_UnkoPrefab", Unko);
			Set(um, "_Particle", ps);
			Sound(root, true);
			Add<JS5Sensor>(root);
			js5Ghost ghost = Add<js5Ghost>(root);
			// Ghost is likewise built before MakeJS.
			ghost._GhostPrefab = Ghost;
			Set(ghost, "_AutoRecover", true);
			js5Think think = Add<js5Think>(root);
			think.moveMarker = marker;
			Set(think, "_LinkPoints", new GameObject[3]);
			Add<JS5AICharacterControl>(root);
			// Set last, once js5root exists, on the label and spring scripts added earlier.
			Set(label, "_HeadGO", b["head"]);
			Set(label, "_root", js5root);
			Set(spring, "_root", js5root);
			return End(root);
		}

		static void State(Animator anim, string name, float length = 1f)
		{
			anim.AddState(name, length);
			// A name shared by two Animators is listed once; box states have no rig| prefix, so
			// they never clash with the creature's.
			if (!StateNames.Contains(name)) { StateNames.Add(name); }
		}

		/// <summary>
		/// js5Sound with a blank clip per js5SndMap entry, in the enums' order, and the
		/// environment clip 0.
		/// </summary>
		public static js5Sound Sound(GameObject go, bool voices, bool env = false)
		{
			js5Sound snd = Add<js5Sound>(go);
			if (voices) {
				foreach (js5SndMap.VoiceMap v in Enum.GetValues(typeof(js5SndMap.VoiceMap))) {
					// Enum members with a negative value are skipped; every other one gets a 1 s
					// blank clip named after it.
					if ((int)v >= 0) { snd.AddVoiceClip(v.ToString(), Clip(v.ToString()), 0f, 1f); }
				}
			}
			foreach (js5SndMap.EffectMap e in Enum.GetValues(typeof(js5SndMap.EffectMap))) {
				if ((int)e >= 0) { snd.AddEffectClip(e.ToString(), Clip(e.ToString()), 0f, 1f); }
			}
			// Only a caller passing env gets the 60 s ENV00_room clip; neither MakeJS nor
			// MakeJSBox asks for it.
			if (env) { snd.AddEnvClip("ENV00_room", Clip("ENV00_room", 60f), 0.5f, 1f); }
			return snd;
		}

		// ------------------------------------------------------------------
		// The ghost (ragdoll)
		// ------------------------------------------------------------------
		static GameObject MakeGhost()
		{
			GameObject root = Begin("JSGhost", "JISSOU_Ghost");
			GameObject rig = Go("rig", root);
			Dictionary<string, GameObject> b = Skeleton(rig);
			Bone(b, "EarPickerL", "head", -0.06f, 0.1f, 0f);
			Bone(b, "EarPickerR", "head", 0.06f, 0.1f, 0f);
			Bone(b, "HairPicker", "head", 0f, 0.06f, -0.07f);
			// Every bone but rig gets the JSGHOST tag, a kinematic body and a trigger box of edge
			// 0.05 for the head or 0.025 for the rest.
			foreach (KeyValuePair<string, GameObject> p in b) {
				if (p.Value == rig) { continue; }
				p.Value.tag = "JSGHOST";
				Body(p.Value, true, p.Key == "hips" ? 0.23f : 0.1f);	// the hips about 1/11 of the whole, as in an 11-bone ragdoll
				Box(p.Value, Vector3.zero, Vector3.one * (p.Key == "head" ? 0.05f : 0.025f), true);
			}
			foreach (KeyValuePair<string, GameObject> p in b) {
				Transform parent = p.Value.transform.parent;
				// Bones whose parent is rig, only hips here, get no joint; each other joint hangs
				// on its parent's Rigidbody, which the loop above made.
				if (p.Value == rig || parent == rig.transform) { continue; }
				CharacterJoint j = p.Value.AddComponent<CharacterJoint>();
				j.connectedBody = parent.GetComponent<Rigidbody>();
			}
			// Added after both loops, so the lift point has no body, tag, collider or joint.
			Bone(b, "hipsLiftPoint", "hips", 0f, 0.05f, 0f);
			Add<js5GhostSensor>(b["hips"]);
			Set(Add<js5Bone>(root), "_BoneTree", rig);
			return End(root);
		}

		// ------------------------------------------------------------------
		// Runtime objects
		// ------------------------------------------------------------------
		static GameObject MakeArrow()
		{
			GameObject root = Begin("ArrowCursor");
			// Layer 29 for the visible arrow; Commands.Show reports the cursor while any renderer
			// under it is enabled.
			GameObject arrow = Go("Arrow", root, 0f, 0f, 0f, null, 29);
			Shape(arrow, Vector3.zero, new Vector3(0.05f, 0.1f, 0.05f));
			Add<ArrowCursor>(root);
			return End(root);
		}

		static GameObject MakeItem(string name, string tag, float size, js5World.JSObjectType type, HandScript.RHandPose pose)
		{
			GameObject root = Begin(name, tag);
			// Centering at y = size sets the sphere on the object's origin: the ball, size 0.05,
			// gets center 0.05, radius 0.05 and a shape box of edge 0.1.
			Vector3 center = new Vector3(0f, size, 0f);
			Shape(root, center, Vector3.one * size * 2f);
			Sphere(root, center, size);
			Body(root, false, 0.1f);
			Add<js5ObjectSemaphore>(root);
			js5ObjectPositioner pos = Add<js5ObjectPositioner>(root);
			pos.ObjectType = type;
			pos.PickupRHandPose = pose;
			// Returned still inactive; the caller adds its own scripts and then calls End.
			return root;
		}

		static GameObject Food(string name, string tag, float heal, float happy, float ddnp)
		{
			// Foods share size 0.03 and the pick hand pose; heal, happy and ddnp differ, for
			// instance konpeito gets 10, 30 and 0.
			GameObject go = MakeItem(name, tag, 0.03f, js5World.JSObjectType.food, HandScript.RHandPose.pick);
			js5ItemObject item = Add<js5ItemObject>(go);
			Set(item, "_Heal", heal);
			Set(item, "_Happy", happy);
			Set(item, "_DDNP", ddnp);
			Set(item, "_Bites", 10);
			return End(go);
		}

		static GameObject MakeUnko()
		{
			GameObject go = MakeItem("unko", "UNKO", 0.03f, js5World.JSObjectType.unko, HandScript.RHandPose.pick);
			Add<UnkoController>(go);
			return End(go);
		}

		static GameObject MakeJSBox()
		{
			GameObject root = Begin("JSBOX", "JSBOX");
			GameObject attach = Go("AttachPoint", root, 0f, 0.05f, 0f);
			// The shape and the solid box are the same 0.4 cube spanning y 0 to 0.4; the trigger
			// sphere reaches 1.2 around that center.
			Shape(root, new Vector3(0f, 0.2f, 0f), new Vector3(0.4f, 0.4f, 0.4f));
			Animator anim = root.AddComponent<Animator>();
			foreach (string st in BoxStates) { State(anim, st, 0.3f); }
			Body(root, false, 2f);
			Box(root, new Vector3(0f, 0.2f, 0f), new Vector3(0.4f, 0.4f, 0.4f));
			Sphere(root, new Vector3(0f, 0.2f, 0f), 1.2f, true);
			NavMeshObstacle obstacle = root.AddComponent<NavMeshObstacle>();
			// Effect clips only, no voices.
			Sound(root, false);
			JSBOXScript box = Add<JSBOXScript>(root);
			// JS must already exist, so MakeJSBox comes last in Make.
			Set(box, "_JSPrefab", JS);
			Set(box, "_AttachPoint", attach);
			Set(box, "_NavObstacle", obstacle);
			return End(root);
		}
	}
}
