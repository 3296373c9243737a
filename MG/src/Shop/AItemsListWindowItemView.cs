using UnityEngine;

namespace Shop
{
  /// <summary>
  /// Item to display at <see cref="ItemsListWindow"/>
  /// </summary>
  public abstract class AItemsListWindowItemView: MonoBehaviour
  {
    /// <summary>
    /// Method called when item is pooled
    /// </summary>
    public virtual void OnPrePooled()
    { }
  }
}
