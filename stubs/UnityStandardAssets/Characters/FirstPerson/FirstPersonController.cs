// Stand-in for the game's modified Standard Assets FirstPersonController (not the real asset): cursor lock flag, MenuOn/MouseLock switches, W/A/S/D walking that stops at static colliders, and mouse look.
using UnityEngine;

namespace UnityStandardAssets.Characters.FirstPerson
{
	public class FirstPersonController : MonoBehaviour
	{
		const float StepOffset = 0.3f;	// what the player steps over, as a CharacterController's stepOffset
		[SerializeField] float m_WalkSpeed = 2.5f;
		[SerializeField] float m_LookSensitivity = 2f;
		[SerializeField] float m_TargetFOV = 60f;
		bool m_CursorLock;
		Transform m_Camera;

		public bool MenuOn { get; set; }
		public bool MouseLock { set; get; }
		public float TargetFOV { get { return m_TargetFOV; } }
		public bool GetCursorLock() { return m_CursorLock; }
		public void SetCursorLock(bool value) { m_CursorLock = value; }

		void Start()
		{
			m_Camera = GetComponentInChildren<Camera>().transform;
		}

		void Update()
		{
			if (MenuOn) return;
			if (!MouseLock) {
				// Yaw turns the body, pitch turns the camera; both start from the current rotations.
				float yaw = Input.GetAxis("Mouse X") * m_LookSensitivity;
				float pitch = Input.GetAxis("Mouse Y") * m_LookSensitivity;
				if (yaw != 0f) transform.localRotation = transform.localRotation * Quaternion.Euler(0f, yaw, 0f);
				if (pitch != 0f) {
					float x = m_Camera.localRotation.eulerAngles.x;
					if (x > 180f) x -= 360f;
					m_Camera.localRotation = Quaternion.Euler(Mathf.Clamp(x - pitch, -90f, 90f), 0f, 0f);
				}
			}
			float v = (Input.GetKey(KeyCode.W) ? 1f : 0f) - (Input.GetKey(KeyCode.S) ? 1f : 0f);
			float h = (Input.GetKey(KeyCode.D) ? 1f : 0f) - (Input.GetKey(KeyCode.A) ? 1f : 0f);
			if (v == 0f && h == 0f) return;
			Vector3 forward = transform.forward;
			Vector3 right = transform.right;
			forward.y = 0f;
			right.y = 0f;
			Vector3 move = forward.normalized * v + right.normalized * h;
			Vector3 step = move.normalized * (m_WalkSpeed * Time.deltaTime);
			if (!Blocked(new Vector3(step.x, 0f, 0f))) transform.position += new Vector3(step.x, 0f, 0f);
			if (!Blocked(new Vector3(0f, 0f, step.z))) transform.position += new Vector3(0f, 0f, step.z);
		}

		// As a CharacterController stops: whether the player's capsule moved by step would overlap a static solid collider
		// that rises above its feet by more than StepOffset.
		bool Blocked(Vector3 step)
		{
			CapsuleCollider own = GetComponent<CapsuleCollider>();
			if (own == null) return false;
			Bounds b = own.bounds;
			Vector3 lo = b.min + step, hi = b.max + step;
			foreach (Collider c in EngineLoop.Components<Collider>()) {
				if (c == own || !c.enabled || c.isTrigger || c.attachedRigidbody != null) continue;
				Bounds s = c.bounds;
				if (s.max.y > lo.y + StepOffset && hi.y > s.min.y && lo.x < s.max.x && hi.x > s.min.x && lo.z < s.max.z && hi.z > s.min.z) return true;
			}
			return false;
		}
	}
}
