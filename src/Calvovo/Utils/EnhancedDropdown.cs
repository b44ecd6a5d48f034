/*
 * A Dropdown subclass that adds nothing to Unity's Dropdown.
 */
using UnityEngine.UI;

namespace Calvovo.Utils
{
	public class EnhancedDropdown : Dropdown
	{
	}
}
