/*
 * Plays a question's voice line and its stage animation whenever the question object is enabled,
 * then plays start_static once that animation's length has passed. SetStage must be assigned
 * before the first enable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AccidentPictureQuestion : MonoBehaviour
{
    [SerializeField] private AudioClip _questionAudio;
    [SerializeField] private string _animationName;
    public AccidentPictureFirstStage SetStage { get; set; }

    private void OnEnable()
    {
        AudioSystem.Instance.StopAllVoices();
        AudioSystem.Instance.PlayVoice(_questionAudio, true);
        StartCoroutine(PlayAnimation());
    }

    private IEnumerator PlayAnimation()
    {
        yield return new WaitForSeconds(SetStage.PlayAnimation(_animationName));
        SetStage.PlayAnimation("start_static");
    }
}
