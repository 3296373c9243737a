/*
 * A UI request carrying a reference to one tutorial controller to act on.
 */
using UnityEngine;

public class UIRequestTutorial : UIRequest
{
    public TutorialController Tutorial;
    public UIRequestTutorial(string requestName, TutorialController tutorialController) : base(requestName)
    {
        Tutorial = tutorialController;
    }
}
