/*
 * Marker attribute with no data of its own. It derives from PropertyAttribute so a property drawer
 * can recognize it.
 */
using UnityEngine;

namespace UnityToolbag
{
	public class SortingLayerAttribute : PropertyAttribute { }
}
