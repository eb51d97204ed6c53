using UnityEngine;
using System.Collections.Generic;

namespace Game
{
	/// <summary>
	/// the pool of ResourceCache and of the battle UI caches. a key is "name|link": name is the object's name,
	/// link the ResourceLinks entry that preloads it. free objects are the inactive children of the pool.
	/// </summary>
	public class GameObjectCache : MonoBehaviour
	{
		protected Dictionary<string, List<GameObject>> _dic = new Dictionary<string, List<GameObject>>();

		// every object of the pool by name
		public Dictionary<string, List<GameObject>> Dic
		{
			get{
				return _dic;
			}
		}

		// ResourceCache's rule of where a name is loaded from
		public static string GetPath(string name)
		{
			if (name.StartsWith("P") || name.StartsWith("E"))
			{
				return "UnitVisuals/" + name;
			}
			if (name.StartsWith("audio"))
			{
				return "Audios/" + name;
			}
			return "Effects/" + name;
		}

		// takes in the children ResourceCache has loaded
		public void Initialize()
		{
			_dic.Clear();
			foreach (Transform child in transform)
			{
				Add(child.gameObject);
			}
		}

		public void Clear()
		{
			foreach (Transform child in transform)
			{
				Destroy(child.gameObject);
			}
			_dic.Clear();
		}

		// a free object named as the key says, loaded when there is none; active: hand it out activated
		public GameObject GetObject(string key, bool active = true)
		{
			string name = key;
			string link = string.Empty;
			int split = key.IndexOf('|');
			if (split >= 0)
			{
				name = key.Substring(0, split);
				link = key.Substring(split + 1);
			}

			GameObject obj = null;
			foreach (Transform child in transform)
			{
				// objects renamed (e.g. "*_NOPOOL") are kept by their users
				if (child.name == name && !child.gameObject.activeSelf)
				{
					obj = child.gameObject;
					break;
				}
			}

			if (obj == null)
			{
				obj = Load(name);
				ResourceCache.UpdateResourceLinks(link, name);
			}

			if (active)
			{
				obj.SetActive(true);
			}
			return obj;
		}

		GameObject Load(string name)
		{
			string path = GetPath(name);
			GameObject obj = null;
			if (path.StartsWith("Audios/"))
			{
				obj = GameObject.Instantiate(Resources.Load("AudioSource")) as GameObject;
				obj.GetComponent<AudioSource>().clip = Resources.Load<AudioClip>(path);
			}
			else
			{
				obj = GameObject.Instantiate(Resources.Load(path)) as GameObject;
			}

			obj.name = name;
			obj.transform.SetParent(transform, false);
			obj.SetActive(false);
			Add(obj);
			return obj;
		}

		void Add(GameObject obj)
		{
			List<GameObject> list;
			if (!_dic.TryGetValue(obj.name, out list))
			{
				list = new List<GameObject>();
				_dic.Add(obj.name, list);
			}
			list.Add(obj);
		}
	}
}
