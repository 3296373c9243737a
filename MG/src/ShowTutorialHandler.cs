/*
 * Shows a tutorial prefab until it is marked read. For an unread tutorial, an instance is created
 * under the tutorials container and its TutorialController is shown; on completion OnDone fires,
 * the instance is destroyed and the request is marked done. A read tutorial only fires OnDone and
 * completes.
 */
using System;
using System.Collections;
using UnityEngine;

public class ShowTutorialHandler : InterfaceRequestHandler
{
    public static event Action<string> OnDone;
    
    public override string Execute(UIRequest request)
    {
        var limitController = request as UIRequestGO;

        if (!InterfaceController.Instance.Tutorials.IsTutorialRead(limitController.GOparam))
        {
            var newOne = GameObject.Instantiate(
                limitController.GOparam,
                new Vector3(0, 0, 0),
                Quaternion.identity
            );
            
            newOne.transform.SetParent(InterfaceController.Instance.Tutorials.transform);

            var controller = newOne.GetComponent<TutorialController>();

            if (controller == null)
            {
                GameObject.Destroy(newOne);
                limitController.SetDone();
                
                return limitController.GOparam.name + " has not contain TutorialController";
            }

            // Prefabs whose names start with this prefix wait 1.2 seconds of scaled time before
            // showing. The delay coroutine runs on InterfaceController's instance.
            if (limitController.GOparam.name.StartsWith("ComplexInventoryTutorial"))
            {
                InterfaceController.Instance.StartCoroutine(WaitToFly(() =>
                {
                    controller.Show(() =>
                    {
                        // Unity names a clone after its prefab with "(Clone)" appended, so this
                        // name differs from the one sent for a read tutorial.
                        OnDone?.Invoke(newOne.name);
                        GameObject.Destroy(newOne);
                        limitController.SetDone();
                    });
                }));
            }
            else
            {
                controller.Show(() =>
                {
                    OnDone?.Invoke(newOne.name);
                    GameObject.Destroy(newOne);
                    limitController.SetDone();
                });
            }
        }
        else
        {
            OnDone?.Invoke(limitController.GOparam.name);
            limitController.SetDone();
        }
        
        return null;
    }

    private IEnumerator WaitToFly(Action onComplete = null)
    {
        yield return new WaitForSeconds(1.2f);
        onComplete?.Invoke();
    }
}
