/*
 * Holds serializable settings for the mini task panel: whether to show a background (true by
 * default), a position root and font settings.
 */
using System;
using UnityEngine;

namespace HOSystem
{
   [Serializable]
   public class MiniTaskPanelSettings
   {
      public bool ShowPanelBackground
      {
         get => _showPanelBackground;
         set => _showPanelBackground = value;
      }

      [SerializeField]
      private bool _showPanelBackground = true;
      
      [SerializeField]
      private Transform _panelPositionRoot;
      public Transform PanelPositionRoot
      {
         get => _panelPositionRoot;
         set => _panelPositionRoot = value;
      }
      
      [SerializeField]
      private FontSettings _fontSettings;
      public FontSettings FontSettings
      {
         get => _fontSettings;
         set => _fontSettings = value;
      }
      /// <summary>
      /// True only while the background is shown and neither a position root nor font settings is
      /// assigned.
      /// </summary>
      public bool IsDefault()
      {
         return _showPanelBackground && _fontSettings == null && _panelPositionRoot == null;
      }
   }
}
