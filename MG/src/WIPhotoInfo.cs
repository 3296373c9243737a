using System;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// One photo of WIAlbumController: unlocked by the room's "_camera_interactive" save flag.
/// </summary>
[Serializable]
public struct WIPhotoInfo
{
    public string room;
    public Sprite image;
    public LocalizedString localizationId;
    public bool isEnable;
}
