/*
 * Empty abstract MonoBehaviour base that both tab page classes derive from.
 */
using UnityEngine;

namespace Cheater
{
	public abstract class ACheaterTabsPageBase : MonoBehaviour
	{
	}
}
