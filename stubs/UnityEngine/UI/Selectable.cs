// Stand-in for UnityEngine.UI Selectable, Button, Slider, Toggle, Dropdown and InputField (not the real engine): values and events, no drawing or pointer input.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Empty in this stub, while Unity's Selectable carries interactable, navigation and transition
	/// state.
	/// </summary>
	public class Selectable : UIBehaviour
	{
	}

	public class Button : Selectable
	{
		UnityEvent m_OnClick = new UnityEvent();
		public UnityEvent onClick { get { return m_OnClick; } }
	}

	public class Slider : Selectable
	{
		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] float m_Value;
		UnityEvent<float> m_OnValueChanged = new UnityEvent<float>();

		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value); } }
		public float value { get { return m_Value; } set { Set(value); } }
		public UnityEvent<float> onValueChanged { get { return m_OnValueChanged; } }

		void Set(float input)
		{
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_WholeNumbers) v = (float)System.Math.Round(v);
			if (v == m_Value) return;
			m_Value = v;
			m_OnValueChanged.Invoke(v);
		}
	}

	public class Toggle : Selectable
	{
		[SerializeField] bool m_IsOn;
		UnityEvent<bool> m_OnValueChanged = new UnityEvent<bool>();

		public bool isOn
		{
			get { return m_IsOn; }
			set { if (m_IsOn == value) return; m_IsOn = value; m_OnValueChanged.Invoke(value); }
		}
		public UnityEvent<bool> onValueChanged { get { return m_OnValueChanged; } }
	}

	public class Dropdown : Selectable
	{
		[System.Serializable]
		public class OptionData
		{
			public string text;
			public OptionData() {}
			public OptionData(string text) { this.text = text; }
		}

		[SerializeField] List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] int m_Value;
		UnityEvent<int> m_OnValueChanged = new UnityEvent<int>();

		public List<OptionData> options { get { return m_Options; } }
		public int value
		{
			get { return m_Value; }
			set
			{
				if (m_Options.Count == 0) return;
				int v = Mathf.Clamp(value, 0, m_Options.Count - 1);
				if (v == m_Value) return;
				m_Value = v;
				m_OnValueChanged.Invoke(v);
			}
		}
		public UnityEvent<int> onValueChanged { get { return m_OnValueChanged; } }
	}

	public class InputField : Selectable
	{
		[SerializeField] Text m_TextComponent;
		[SerializeField] string m_Text = "";
		bool m_Focused;
		UnityEvent<string> m_OnValueChanged = new UnityEvent<string>();
		UnityEvent<string> m_OnEndEdit = new UnityEvent<string>();

		public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; } }
		public bool isFocused { get { return m_Focused; } }

		// Like Unity, the shown label follows the text and a change from code fires onValueChanged.
		public string text
		{
			get { return m_Text; }
			set
			{
				if (m_Text == value) return;
				m_Text = value;
				if (m_TextComponent != null) m_TextComponent.text = value;
				m_OnValueChanged.Invoke(value);
			}
		}

		/// <summary>
		/// Focus takes effect at once in this stub, while Unity's ActivateInputField sets focus
		/// only on the field's next update, so isFocused stays false until then.
		/// </summary>
		public void ActivateInputField() { m_Focused = true; }

		public void DeactivateInputField()
		{
			if (!m_Focused) return;
			m_Focused = false;
			m_OnEndEdit.Invoke(m_Text);
		}

		void OnDisable() { DeactivateInputField(); }
	}
}
