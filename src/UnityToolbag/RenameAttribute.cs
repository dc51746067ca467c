using UnityEngine;

namespace UnityToolbag
{
	public class RenameAttribute : PropertyAttribute
	{
		public string NewName { get; private set; } // NewName looks better than Name in the inspector.

		/// <summary>
		/// The label is fixed here. The private setter blocks later changes.
		/// </summary>
		public RenameAttribute(string name)
		{
			NewName = name;
		}
	}
}
