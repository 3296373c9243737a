/*
 * Button handlers for an office screen; the shop and back buttons switch to the ShopScreen and
 * MainMenu scenes through SceneTransition.
 */
using UnityEngine;

public class OfficeController : MonoBehaviour
{
    public void OnAchievementButtonPressed()
    {
        
    }

    public void OnAlbumButtonPressed()
    {
        
    }

    public void OnShopButtonPressed()
    {
        SceneTransition.SwitchToScene("ShopScreen", null, true);
    }

    public void OnMapButtonPressed()
    {
        
    }

    public void OnBackButtonPressed()
    {
        SceneTransition.SwitchToScene("MainMenu", null, true);
    }
}
