using UnityEngine;

/// <summary>
/// シングルトンの基底クラス
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	/// <summary>
	/// The scene's object of type T, found once and kept; a destroyed one counts as missing, so the
	/// next scene's object is found after a scene load.
	/// </summary>
	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<T>();
			}

			return instance;
		}
	}

	/// <summary>
	/// Makes the object on a new GameObject kept across scene loads, unless one exists already.
	/// </summary>
	public static void CreateInstance()
	{
		if (Instance == null)
		{
			instance = new GameObject(typeof(T).Name).AddComponent<T>();
			DontDestroyOnLoad(instance);
		}
	}
}
