/*
 * Indexes every transform under a bone tree, plus extra named bones, by a name key when the object
 * wakes, then offers lookup, rotation, per-axis angle limits, physics switches and pose copying
 * between two instances. Awake builds the dictionary and a key list whose order gives each part's
 * parent index, and the other methods read both, so they need Awake to have run with a bone tree
 * set. Parts are structs, so a method that changes one must write it back into the dictionary, as
 * SetConstrain and StoredTransform do. An unknown name yields a placeholder part whose go is null,
 * and callers test that to skip work.
 */
using UnityEngine;
using System.Collections.Generic;

public class js5Bone : MonoBehaviour {
    
    [SerializeField] GameObject _BoneTree;

	[System.Serializable]
	public struct AddBonesData {
		public string name;
		public GameObject go;
	}
	
	[SerializeField] AddBonesData[] _AddBones;
	
    /// <summary>
    /// The const flags mark which of const_Min and const_Max is in force per axis; parent is an
    /// index into _JSPartKeys, or -1 when the parent transform is not a registered bone.
    /// </summary>
    public struct JSBonePart
	{
        public GameObject go;
        public Transform  tr;
		public Vector3	  storedPosition;
		public Quaternion storedRotation;
		public Vector3    init_local_pos;
		public Quaternion init_local_rot;
		public bool       const_xMin;
		public bool       const_xMax;
	    public bool       const_yMin;
		public bool       const_yMax;
		public bool       const_zMin;
		public bool       const_zMax;
		public Vector3	  const_Min;
		public Vector3	  const_Max;
		public Rigidbody  rigidbody;
		public Collider   coll;
		public int        parent;
		public bool       skipCopy;
	}

	private Transform _BoneTransform;
    private Dictionary<string, JSBonePart> _JSBonePart = new Dictionary<string, JSBonePart>();
	private const string _UsingBornPosition = "hips";
	private List<string> _JSPartKeys;
	private JSBonePart   _NullCharPart;

	// Use this for initialization
	void Awake () {
        if(_BoneTree == null)
        {
            return;
        }
		this._BoneTransform = this._BoneTree.transform;
		
        // The result includes the bone tree root's own transform as well as its children.
        Component[] allTransform = this._BoneTransform.GetComponentsInChildren(typeof(Transform));

        foreach(Transform tr in allTransform)
        {
            // 種類別が!から始まるとき無視してください
            if(tr.gameObject.name.StartsWith("!")) {
                continue;
            }
			var add = new JSBonePart();
            add.go 	   = tr.gameObject;
			add.tr 	   = add.go.transform;
			add.init_local_pos = add.go.transform.localPosition;
			add.init_local_rot = add.go.transform.localRotation;
			add.const_zMax = add.const_zMin = add.const_yMax = add.const_yMin = add.const_xMax = add.const_xMin = false;
			add.const_Max = add.const_Min = Vector3.zero;
			add.rigidbody = add.go.GetComponent<Rigidbody>();
			add.coll  	  = add.go.GetComponent(typeof(Collider)) as Collider;
			add.parent    = -1;

            // Such a bone is still indexed; CopyBoneRotateTo just leaves its counterpart on the
            // target alone.
            if(tr.gameObject.name.StartsWith("@")) {
                add.skipCopy = true;
            }

	        // The key is the text after the dash, so "a-b" registers as "b" and "a" registers
	        // whole; a name with two or more dashes, such as "a-b-c", is not registered. A
	        // repeated key makes Dictionary.Add throw and stops Awake.
	        string[] dataSpl = add.go.name.Split(new char[] {'-'});
	        if(dataSpl.Length==1) {
				this._JSBonePart.Add(dataSpl[0], add);
	        }

	        if(dataSpl.Length==2) {
				this._JSBonePart.Add(dataSpl[1], add);
	        }
        }

		// extend bone data add.
		for(var i=0; i<_AddBones.Length; i++) {
			// Extra bones start with no parent (-1), like the others, until the loop below finds
			// the real one.
			var add 	 = new JSBonePart();
			add.go 	   	 = _AddBones[i].go;
			add.tr 	   	 = add.go.transform;
			add.init_local_pos = add.go.transform.localPosition;
			add.init_local_rot = add.go.transform.localRotation;
			add.const_zMax = add.const_zMin = add.const_yMax = add.const_yMin = add.const_xMax = add.const_xMin = false;
			add.const_Max = add.const_Min = Vector3.zero;
			add.rigidbody = add.go.GetComponent<Rigidbody>();
			add.coll  	  = add.go.GetComponent(typeof(Collider)) as Collider;
			add.parent    = -1;
			this._JSBonePart.Add(_AddBones[i].name, add);
		}

		// parents Key!
		this._JSPartKeys = new List<string>(this._JSBonePart.Keys);
		for(var i=0; i<this._JSPartKeys.Count; i++) {
			Transform parents = this._JSBonePart[this._JSPartKeys[i]].tr.parent;
			if(parents == null) {
				continue;
			}
			for(var j=0; j<this._JSPartKeys.Count; j++) {
				if(j == i) {
					continue;
				}
				if(this._JSBonePart[this._JSPartKeys[j]].tr == parents) {
					var part = this._JSBonePart[this._JSPartKeys[i]];
					part.parent = j;
					this._JSBonePart[this._JSPartKeys[i]] = part;
					break;
				}
			}
		}

		// The placeholder GetBone returns for unknown names; its null go is the signal callers
		// test.
		this._NullCharPart.go = null;
		this._NullCharPart.tr = null;
		this._NullCharPart.init_local_pos = Vector3.zero;
		this._NullCharPart.init_local_rot = Quaternion.identity;
		this._NullCharPart.const_zMax = this._NullCharPart.const_zMin = this._NullCharPart.const_yMax = this._NullCharPart.const_yMin = this._NullCharPart.const_xMax = this._NullCharPart.const_xMin = false;
		this._NullCharPart.const_Max = this._NullCharPart.const_Min = Vector3.zero;
		this._NullCharPart.rigidbody = null; 
	}

	/// <summary>
	/// erot holds Euler angles in 0..360, and values of 180 or more are read as negative. With xMin
	/// -30 and erot.x 300, 300-360 = -60 is below -30, so x becomes 330; with xMax 45 and erot.x
	/// 60, x becomes 45. Any y from 175 to 185 is set to 0. An unknown bone gives a zero vector.
	/// </summary>
	public Vector3 GetBoneConstrain(string name, Vector3 erot) {
		var part = this.GetBone(name);
		if(part.go == null) {
			return Vector3.zero;
		}
		if(part.const_xMin && erot.x >= 180f && erot.x-360f < part.const_Min.x) {
			erot.x = part.const_Min.x+360f;
		}
		if(part.const_xMax && erot.x < 180f && erot.x > part.const_Max.x) {
			erot.x = part.const_Max.x;
		}
		if(part.const_yMin && erot.y > 185f && erot.y-360f < part.const_Min.y) {
			erot.y = part.const_Min.y+360f;
		}
		if(part.const_yMax && erot.y < 175f && erot.y > part.const_Max.y) {
			erot.y = part.const_Max.y;
		}
		if(erot.y <= 185f && erot.y >= 175f) {
			erot.y = 0f;
		}
		if(part.const_zMin && erot.z >= 180f && erot.z-360f < part.const_Min.z) {
			erot.z = part.const_Min.z+360f;
		}
		if(part.const_zMax && erot.z < 180f && erot.z > part.const_Max.z) {
			erot.z = part.const_Max.z;
		}
        return erot;
	}

    /// <summary>
    /// Sets the world rotation; RotateLocal below sets the rotation relative to the parent instead.
    /// </summary>
    public void Rotate(string name, Quaternion rot) {
		var part = this.GetBone(name);
		if(part.go == null) {
			return;
		}	
        part.tr.rotation = rot;
    }

    public void RotateLocal(string name, Quaternion rot) {
		var part = this.GetBone(name);
		if(part.go == null) {
			return;
		}	
        part.tr.localRotation = rot;
    }

	public void SetBone(string name, JSBonePart part) {
		if(this._JSBonePart.ContainsKey(name)) {
			this._JSBonePart[name] = part;
		} else {
			// こんな部位ねーから発動させないでおいて（＾q＾）
		}
	}

	public JSBonePart GetBone(string name) {
		if(this._JSBonePart.ContainsKey(name)) {
			return this._JSBonePart[name];
		}
		return this._NullCharPart; //default
	}

	/// <summary>
	/// Follows the stored parent index back through the key list; bones with no registered parent
	/// give the placeholder.
	/// </summary>
	public JSBonePart GetBoneParent(string name) {
		if(this._JSBonePart.ContainsKey(name)) {
			JSBonePart part = this._JSBonePart[name];
			if(part.parent >= 0) {
                return this._JSBonePart[this._JSPartKeys[part.parent]];
			}
		}
		return this._NullCharPart; //default
	}

	/// <summary>
	/// Arguments come in pairs of an axis key and a numeric string, for example "xMin", "-30",
	/// "xMax", "45". Non-string arguments make the cast throw; unparsable numbers, unknown keys and
	/// a trailing odd argument are skipped.
	/// </summary>
	public bool SetConstrain(string name, params object[] xyzParams) {
		var part = this.GetBone(name);
		if(part.go == null) {
			return false;
		}	
		for(var i=0; i<xyzParams.Length-1; i+=2) {
			double value;
			if(double.TryParse((string)xyzParams[i+1], out value) == false) {
				continue;
			}
			switch((string)xyzParams[i]) {
			case "xMin":
				// A minimum is taken only if negative and a maximum only if positive, and once set
				// a flag is never cleared here.
				if((float)value < 0f) {
					part.const_Min.x = (float)value; part.const_xMin = true;
				}
				break;
			case "xMax":
				if((float)value > 0f) {
					part.const_Max.x = (float)value; part.const_xMax = true;
				}
				break;
			case "yMin":
				if((float)value < 0f) {
					part.const_Min.y = (float)value; part.const_yMin = true;
				}
				break;
			case "yMax":
				if((float)value > 0f) {
					part.const_Max.y = (float)value; part.const_yMax = true;
				}
				break;
			case "zMin":
				if((float)value < 0f) {
					part.const_Min.z = (float)value; part.const_zMin = true;
				}
				break;
			case "zMax":
				if((float)value > 0f) {
					part.const_Max.z = (float)value; part.const_zMax = true;
				}
				break;
			}
		}
		this._JSBonePart[name] = part;
		return true;
	}

	public void IsKinematic(bool sw, string partName) {
		// The key list holds the same names as the dictionary, so this only stops unknown names
		// early.
		if(this._JSPartKeys.Contains(partName) == false) {
			return;
		}	

		var part = this.GetBone(partName);
		if(part.rigidbody != null) {
    		part.rigidbody.isKinematic = sw;
		}
	}
	
	public void IsKinematic(bool sw) {
		for(var i=0; i<this._JSPartKeys.Count; i++) {
			var part = this.GetBone(this._JSPartKeys[i]);
			if(part.rigidbody != null) {
				part.rigidbody.isKinematic = sw;
			}
		}
	}

	public void IsTrigger(bool sw) {
		for(var i=0; i<this._JSPartKeys.Count; i++) {
			var part = this.GetBone(this._JSPartKeys[i]);
			if(part.coll != null) {
				part.coll.isTrigger = sw;
			}
		}
	}

	/// <summary>
	/// Saves each bone's world pose into its stored fields; the part is a copy, so SetBone writes
	/// it back.
	/// </summary>
	public void StoredTransform() {
		for(var i=0; i<this._JSPartKeys.Count; i++) {
			var part = this.GetBone(this._JSPartKeys[i]);
			part.storedPosition = part.tr.position;
			part.storedRotation = part.tr.rotation;
			this.SetBone(this._JSPartKeys[i], part);
		}
	}

	/// <summary>
	/// Takes local rotation and world position from the same-named bones of the other instance;
	/// skipCopy is not checked here, and names the source lacks are skipped.
	/// </summary>
	public void CopyBoneRotateFrom(js5Bone boneset) {
		for(var i=0; i<this._JSPartKeys.Count; i++) {
			var part = this._JSBonePart[this._JSPartKeys[i]];
			var copy = boneset.GetBone(this._JSPartKeys[i]);
			if(copy.go == null) {
				continue;
			}
        	part.tr.localRotation = copy.tr.localRotation;
			part.tr.position      = copy.tr.position;
		}
	}

	/// <summary>
	/// Pushes only local rotations to the target, except the hips bone, whose position also moves
	/// 90% of the way toward this one on each call.
	/// </summary>
	public void CopyBoneRotateTo(js5Bone boneset) {
		for(var i=0; i<this._JSPartKeys.Count; i++) {
			JSBonePart part = this._JSBonePart[this._JSPartKeys[i]];
			if(part.skipCopy == true) {
				continue;
			}
			var copy = boneset.GetBone(this._JSPartKeys[i]);
			if(copy.go == null) {
				continue;
			}
        	copy.tr.localRotation = part.tr.localRotation;
			if(this._JSPartKeys[i] == _UsingBornPosition) {
				copy.tr.position      = Vector3.Lerp(copy.tr.position, part.tr.position, 0.9f);
			}
		}
	}

	/// <summary>
	/// Pairs every registered bone collider with the given collider so the physics engine ignores
	/// contacts between them.
	/// </summary>
	public void SetIgnoreCollision(Collider ignColl) {
		for(var i=0; i<this._JSPartKeys.Count; i++) {
			JSBonePart part = this._JSBonePart[this._JSPartKeys[i]];
			if(part.coll != null) {
				Physics.IgnoreCollision(part.coll, ignColl);
			}
		}
	}

}
