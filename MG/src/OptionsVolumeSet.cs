/*
 * Holds two public slider object references assigned in the inspector.
 */
using UnityEngine;

public class OptionsVolumeSet : MonoBehaviour
{
    public GameObject sliderMus;
    public GameObject sliderSFX;

    void Start()
    {
    }     
}
