// Stand-in for the Unity engine's UI and events, a host that cannot run here: only what
// LeerSensoresWithOutPanels calls, and the clicks and choices that the start and the tests make through them.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		UnityAction calls;

		public void AddListener(UnityAction call)
		{
			calls += call;
		}

		public void Invoke()
		{
			if (calls != null)
				calls();
		}
	}

	public class UnityEvent<T0>
	{
		UnityAction<T0> calls;

		public void AddListener(UnityAction<T0> call)
		{
			calls += call;
		}

		public void Invoke(T0 arg0)
		{
			if (calls != null)
				calls(arg0);
		}
	}
}

namespace UnityEngine.UI
{
	public class Button : Component
	{
		public UnityEvent onClick = new UnityEvent();
	}

	public class InputField : Component
	{
		public string text = "";
	}

	public class Text : Component
	{
		public bool enabled = true;
	}

	public class Dropdown : Component
	{
		public class OptionData
		{
			public string text;
		}

		public List<OptionData> options = new List<OptionData>();
		public UnityEvent<int> onValueChanged = new UnityEvent<int>();
		int current;

		// As in Unity, choosing another entry raises onValueChanged.
		public int value
		{
			get { return current; }
			set
			{
				if (value == current)
					return;
				current = value;
				onValueChanged.Invoke(value);
			}
		}

		public void ClearOptions()
		{
			options.Clear();
		}

		public void AddOptions(List<string> options)
		{
			foreach (string option in options)
				this.options.Add(new OptionData { text = option });
		}
	}
}
