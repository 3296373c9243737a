using System.Collections;
using UnityEngine;

//Вращение объекта
public class AnimLevitation : MonoBehaviour
{
    [Header("Rotation")]
    public float MinRotationTime = 2f;				// минимальное время вращения в одну сторону
    public float MaxRotationTime = 4f;				// максимальное время вращения в одну сторону
    public float MinRotationAmplitude = 5f;			//минимальная амплитуда угла поворота	
    public float MaxRotationAmplitude = 10f;		//максимальная амплитуда угла поворота

    [Header("Movement")]
    public float MinMovementTime = 2f;				// минимальное время движения в одну сторону
    public float MaxMovementTime = 4f;				// максимальное время движения в одну сторону
    public float MinMovementAmplitude = 5f;			//минимальная амплитуда движения	
    public float MaxMovementAmplitude = 10f;		//максимальная амплитуда движения

    private Vector3 _startLocalPosition;			//начальные координаты
    private Vector3 _startLocalRotation;			//начальный поворот

    private float _speedRotationTime;				// время вращения в одну сторону
    private float _rotationAmplitude;				// амплитуда угла поворота

    private float _speedMovementTime;				// время движения в одну сторону
    private float _movementAmplitude;				// амплитуда движения
    private float _movementAngle;					//угол направления

    void Awake()
    {
        _startLocalPosition = transform.localPosition;
        _startLocalRotation = transform.localRotation.eulerAngles;

        _speedRotationTime = Random.Range(MinRotationTime, MaxRotationTime);
        _rotationAmplitude = Random.Range(MinRotationAmplitude, MaxRotationAmplitude);

        _speedMovementTime = Random.Range(MinMovementTime, MaxMovementTime);
        _movementAmplitude = Random.Range(MinMovementAmplitude, MaxMovementAmplitude);
        // Random times are drawn once in Awake, so each instance keeps its own rhythm and objects
        // are not in phase.
        _movementAngle = Random.Range(0f, Mathf.PI);

        StartCoroutine(AnimateSpriteAlphaCoroutine());
    }

    /// <summary>
    /// speedMultiplayer runs 1→0→1 over each period. With a period of 4 s it is 1 at t=0, 0 at t=2
    /// and 1 at t=4.
    /// </summary>
    IEnumerator AnimateSpriteAlphaCoroutine()
    {
        float timeRotation = 0f;
        float timeMovement = 0f;

        while (true)
        {
            timeRotation += Time.deltaTime;
            // The modulo keeps time inside one period, so the motion loops forever without
            // growing.
            timeRotation %= _speedRotationTime;
            float speedMultiplayer = Mathf.Abs(timeRotation - _speedRotationTime / 2f) / (_speedRotationTime / 2f);
            // The cosine of m·π swings the z angle between start−amplitude and start+amplitude.
            // For example, with amplitude 5 it goes from −5° at the period edges to +5° at the
            // middle.
            transform.localRotation = Quaternion.Euler(_startLocalRotation.x, _startLocalRotation.y, _startLocalRotation.z + Mathf.Cos(speedMultiplayer* Mathf.PI) * _rotationAmplitude);

            timeMovement += Time.deltaTime;
            timeMovement %= _speedMovementTime;
            speedMultiplayer = Mathf.Abs(timeMovement - _speedMovementTime / 2f) / (_speedMovementTime / 2f);
            // The offset grows from 0 to the full amplitude along one random direction, with the
            // angle in [0, π). For example, angle 0 gives pure vertical motion up to +amplitude.
            transform.localPosition = new Vector3(_startLocalPosition.x + _movementAmplitude * speedMultiplayer * Mathf.Sin(_movementAngle), _startLocalPosition.y + _movementAmplitude * speedMultiplayer * Mathf.Cos(_movementAngle), _startLocalPosition.z);

            yield return null;
        }
    }
}
