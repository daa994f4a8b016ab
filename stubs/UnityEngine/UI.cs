// Stand-in for UnityEngine.UI, UnityEngine.EventSystems and UnityEngine.Events: graphics, buttons, clicks.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class VertexHelper
	{
		internal int currentVertCount;

		public void Clear() { currentVertCount = 0; }
	}

	/// <summary>What is drawn is what OnPopulateMesh leaves in the mesh.</summary>
	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = new Color(1, 1, 1, 1);

		protected virtual void OnPopulateMesh(VertexHelper vh) { vh.currentVertCount = 4; }

		/// <summary>True when an active, enabled graphic puts something on screen.</summary>
		public bool IsDrawn()
		{
			var vh = new VertexHelper();
			OnPopulateMesh(vh);
			return isActiveAndEnabled && vh.currentVertCount > 0 && color.a > 0;
		}
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}

	public class Text : Graphic
	{
		public string text { get; set; } = string.Empty;
	}

	public class Button : MonoBehaviour, IPointerClickHandler
	{
		public UnityEvent onClick { get; } = new UnityEvent();

		/// <summary>
		/// Unlike Unity's Button, this stub ignores eventData and never checks interactable; only
		/// the active-and-enabled test gates onClick.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData)
		{
			if (isActiveAndEnabled) onClick.Invoke();
		}
	}
}

namespace UnityEngine.Events
{
	public class UnityEvent
	{
		private readonly List<Action> listeners = new List<Action>();

		public void AddListener(Action call) { listeners.Add(call); }

		public void RemoveListener(Action call) { listeners.Remove(call); }

		public void Invoke()
		{
			foreach (var call in listeners.ToList()) call();
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
	}

	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}
