// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			return aNull && bNull || !aNull && !bNull && ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return o != null; }

		public override bool Equals(object other) { return other is Object o ? this == o : other == null && this == null; }

		public override int GetHashCode() { return base.GetHashCode(); }

		public static T Instantiate<T>(T original) where T : Object
		{
			return Instantiate(original, null, false);
		}

		/// <summary>A prefab is a recipe that the host registers; a copy runs the recipe again.</summary>
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			var source = original as GameObject ?? ((Component)(Object)original).gameObject;
			GameObject copy;
			EngineLoop.loading++;
			try
			{
				copy = source.recipe();
				copy.name = source.name + "(Clone)";
				copy.transform.SetParent(parent, worldPositionStays);
			}
			finally
			{
				EngineLoop.loading--;
			}
			EngineLoop.Wake(copy);
			if (original is GameObject) return (T)(Object)copy;
			return (T)(Object)copy.GetComponent(original.GetType());
		}

		public static void Destroy(Object obj)
		{
			if ((object)obj != null) EngineLoop.destroyQueue.Add(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? ((Component)target).gameObject;
			go.transform.root.gameObject.keep = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return EngineLoop.objects.Where(go => go.activeInHierarchy)
				.SelectMany(go => go.components).OfType<T>().FirstOrDefault();
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Func<GameObject> recipe;
		internal bool isPrefab;
		internal bool keep;
		private bool active = true;

		public GameObject(string name)
		{
			this.name = name;
			isPrefab = EngineLoop.prefabDepth > 0;
			EngineLoop.objects.Add(this);
			AddComponent<RectTransform>();
		}

		public Transform transform { get { return (Transform)components[0]; } }

		public bool activeInHierarchy
		{
			get { return active && !destroyed && !isPrefab && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			active = value;
			if (value) EngineLoop.Wake(this);
		}

		public T AddComponent<T>() where T : Component
		{
			foreach (RequireComponent require in typeof(T).GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(require.type) == null) AddComponent(require.type);
			}
			return (T)AddComponent(typeof(T));
		}

		internal Component AddComponent(Type type)
		{
			var component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			if (EngineLoop.loading == 0) EngineLoop.Wake(this);
			return component;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

		public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }

		public void SendMessage(string methodName, object value)
		{
			foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
			{
				EngineLoop.Call(behaviour, methodName, value);
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform { get { return gameObject.transform; } }

		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;

		internal bool awoken;
		internal bool started;

		public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy && !destroyed; } }

		/// <summary>The engine's work for this component in one frame.</summary>
		internal virtual void Tick() { }
	}

	public class MonoBehaviour : Behaviour
	{
		internal override void Tick() { EngineLoop.Call(this, "Update"); }
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();

		public Transform parent { get; private set; }

		public Vector3 localPosition { get; set; }

		public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

		public Vector3 position
		{
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		internal Transform root { get { return parent == null ? this : parent.root; } }

		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			var world = position;
			if (parent != null) parent.children.Remove(this);
			parent = newParent;
			if (parent != null) parent.children.Add(this);
			if (worldPositionStays) position = world;
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) { return children[index]; }
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; }
	}
}
