/*
 * Lets named material variants be swapped into the material slots of skinned mesh parts. At Start,
 * each configured entry finds its part through js5Parts and records every current material slot of
 * that renderer in its variant list. Later calls to ChangeMaterial pick variants by name or by
 * list position and write them into their slots. The chosen variant is flagged active and the
 * others inactive.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each entry's linkGO must be a part known to js5Parts, since Start resolves everything else from
/// it.
/// </summary>
public class js5Material : MonoBehaviour {

	////////////////////////////////////////////
	////////////////////////////////////////////

	[System.Serializable]
	public struct MaterialData {
		public string	name;
		public Material	mat;
		/// <summary>
		/// Slot index in the renderer's materials array that this variant is written into.
		/// </summary>
		public int		matidx;
		public bool		active;
	}

	[System.Serializable]
	public struct MaterialList {
		public string						linkName;
		public GameObject					linkGO;
		public SkinnedMeshRenderer			linkSmr;
		public List<MaterialData>			matsData;
	}

	////////////////////////////////////////////
	////////////////////////////////////////////

	private js5Root						_root;

	[SerializeField]
	public List<MaterialList>			_MatList = new List<MaterialList>();

	////////////////////////////////////////////
	////////////////////////////////////////////

	private void Start() {
		_root = GetComponent<js5Root>();

		for (int a=0; a < _MatList.Count; a++) {
			MaterialList m = _MatList[a];
			js5Parts.ModelObject mo;

			// Takes the part's key from the model lookup, so linkGO must belong to the parts list
			// or linkName comes back empty and linkSmr is left unset, with no slots recorded.
			m.linkName = _root._Parts.GetModelObject (m.linkGO, out mo);

			// mo.smr is null when the lookup fails, so the loop below records nothing for that
			// entry.
			m.linkSmr = mo.smr;
			for (int b=0; m.linkSmr != null && b < m.linkSmr.materials.Length; b++) {
				MaterialData md = new MaterialData ();

				md.active = true;
				// Renderer.materials returns per-renderer instances, so each recorded material is
				// an instance and its name carries a " (Instance)" suffix, which is stripped below
				// so it matches plain names.
				md.mat = m.linkSmr.materials [b];
				md.matidx = b;
				md.name = m.linkSmr.materials [b].name.Replace (" (Instance)", string.Empty);

				// Inserting at the front reverses slot order, and the recorded slots come before
				// any entries set up in the inspector. With 3 slots the list starts slot 2, slot
				// 1, slot 0.
				m.matsData.Insert (0, md);
			}

			// MaterialList is a struct, so linkName and linkSmr only persist once the copy is
			// written back. matsData is a shared List and was already changed in place.
			_MatList [a] = m;
		}
	}

	////////////////////////////////////////////
	////////////////////////////////////////////

	public void ChangeMaterial(string linkName, string matName) {

		for (int a=0; a < _MatList.Count; a++) {
			if (_MatList [a].linkName == linkName) {

				for (int b=0; b < _MatList[a].matsData.Count; b++) {
					MaterialData md = _MatList [a].matsData [b];

					if (md.name == matName) {
						// The materials getter hands back an array copy, so the edited array has
						// to be assigned back for the renderer to change.
						Material[] lm = _MatList [a].linkSmr.materials;
						lm [md.matidx] = md.mat;

						_MatList [a].linkSmr.materials = lm;

						md.active = true;
						// MaterialData is a struct, so the active flag only sticks once it is
						// written back into the list.
						_MatList [a].matsData [b] = md;

					} else if (md.active) {
						md.active = false;
						_MatList [a].matsData [b] = md;
					}
				}
			}
		}
	}

	/// <summary>
	/// idx is a position in matsData, not a slot number. With the reversed order from Start and 3
	/// slots, idx 0 applies the material recorded for slot 2.
	/// </summary>
	public void ChangeMaterial(string linkName, int idx) {

		for (int a=0; a < _MatList.Count; a++) {
			if (_MatList [a].linkName == linkName) {

				for (int b=0; b < _MatList[a].matsData.Count; b++) {
					MaterialData md = _MatList [a].matsData [b];

					if (b == idx) {
						Material[] lm = _MatList [a].linkSmr.materials;
						lm [md.matidx] = md.mat;

						_MatList [a].linkSmr.materials = lm;

						md.active = true;
						_MatList [a].matsData [b] = md;

					} else if (md.active) {
						md.active = false;
						_MatList [a].matsData [b] = md;
					}
				}
			}
		}
	}
}
