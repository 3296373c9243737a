/*
 * Serializable data holders filled in the Unity inspector. ClickDependency pairs a clickable item
 * with its slot image, the sprite to show for a correct answer and a particle effect.
 * SwapDependency pairs a swappable item with the index it counts as correct at.
 * ClickSwapDependency groups one of each. Only read-only properties are exposed, so the values
 * come from serialized data alone.
 */
using System;

using UnityEngine;

namespace InteractivesLibrary.InteractiveThinkingOver.Scripts
{
[Serializable]
public class ClickSwapDependency
{
   [SerializeField] private ClickDependency _clickDependency;
   [SerializeField] private SwapDependency _swapDependency;

   public ClickDependency GetClickDependency => _clickDependency;
   public SwapDependency GetSwapDependency => _swapDependency;
}

[Serializable]
public class ClickDependency
{
   [SerializeField] private InteractiveThinkingOverClickItem _clickItem;
   [SerializeField] private UnityEngine.UI.Image _slot;
   [SerializeField] private Sprite _correctImage;
   [SerializeField] private ParticleSystem _movingParticle;

   public InteractiveThinkingOverClickItem GetClickItem => _clickItem;
   public UnityEngine.UI.Image GetSlot => _slot;
   public Sprite GetCorrectImage => _correctImage;
   public ParticleSystem GetMovingParticle => _movingParticle;
}

[Serializable]
public class SwapDependency
{
   [SerializeField] private InteractiveThinkingOverSwapItem _swapItem;
   [SerializeField] private int _correctIndex;

   public InteractiveThinkingOverSwapItem GetSwapItem => _swapItem;
   public int GetCorrectIndex => _correctIndex;
}
}
