/*
 * A Unity component that holds a list of path strings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	public class ResourceList : MonoBehaviour
	{
		/// <summary>
		/// Public, so Unity serializes it; it starts empty.
		/// </summary>
		public List<string> PathList = new List<string>();
	}
}
