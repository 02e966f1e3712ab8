using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BehaviorDesigner.Runtime;
using JS5Host;
using UnityEngine;

/// <summary>
/// An example, neither the game nor a test: it plays the part of a host that places what the
/// game's scene does not hold (the Behavior Designer tasks, WorldSave, VertexChecker and
/// RenderChecker) in a game started with the host's scene and commands, and prints what each did.
/// </summary>
public static class Placing
{
	public static void Main()
	{
		Console.OutputEncoding = Encoding.UTF8;
		Scene.Build();
		Commands.Run("seed 5");
		Commands.Run("click Start");
		Commands.Run("wait 2");
		js5Root js = EngineLoop.SceneObjects.Select(g => g.GetComponent<js5Root>()).First(r => r != null);

		Directory.CreateDirectory("SaveData");
		new GameObject("WorldSave").AddComponent<WorldSave>();
		using (BinaryReader save = new BinaryReader(File.OpenRead("SaveData/save.jss5"))) {
			Console.WriteLine("WorldSave: SaveData/save.jss5 written and read back, " + save.BaseStream.Length + " bytes, IV length " + save.ReadInt32());
		}
		js.transform.Find("body").gameObject.AddComponent<VertexChecker>();
		GameObject render = new GameObject("RenderChecker");
		render.AddComponent<RenderChecker>();
		Commands.Run("wait 0.1");
		Console.WriteLine("RenderChecker: added " + render.GetComponents<MonoBehaviour>().Count(c => c.GetType().Name == "TestClass") + " TestClass");

		// The tree takes the JS over from its own thinking: a selector over the three tasks.
		Transform player = GameObject.Find("Player").transform;
		js.transform.position = player.position + player.forward * 0.8f + Vector3.down * 0.9f;
		js._Think.enabled = false;
		BehaviorTree tree = js.gameObject.AddComponent<BehaviorTree>();
		tree.AddTask(new js5BhDInitActions { _root = js });
		tree.AddTask(new js5BhDIsRagdoll { _root = js });
		tree.AddTask(new js5BhDRandomWalk { _root = js });
		Ticks(tree, js, 1f);
		Commands.Run("press K");
		Console.WriteLine("(kicked)");
		Ticks(tree, js, 6f);
	}

	static void Ticks(BehaviorTree tree, js5Root js, float seconds)
	{
		for (float end = Time.time + seconds; Time.time < end; ) {
			Commands.Run("wait 0.5");
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[{0:0.0}] {1}: {2}, {3}, target {4}", Time.time,
				tree.EndingTask.GetType().Name, tree.ExecutionStatus, js._Anim.GetCurrentStateName(), js._Think.moveMarker.transform.position));
		}
	}
}
