/*
 * Inspector data for one blanked text field: its blur cover, its shown text, the parent of its
 * answer choices, and the correct choice's child index.
 */
using System;

using Newtonsoft.Json;

using DG.Tweening;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Interactive.TextVariants
{
	[Serializable]
	public class InteractiveTextVariant
	{
		public Image BlurImage;
		public TextMeshProUGUI TextField;
		public Transform VariantsParent;
		public int WinIndex;

		private PointerEnterHandler _pointerEnterHandler;

		public PointerEnterHandler PointerEnterHandler
		{
			set { _pointerEnterHandler = value; }
			get { return _pointerEnterHandler; }
		}
	}
}
