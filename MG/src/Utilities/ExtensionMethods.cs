/*
 * Small extension and helper methods: animator parameter lookup, pruning dictionary entries whose
 * Unity object keys were destroyed, mesh triangle drawing and point tests, pointer and rect
 * checks, sprite fades, child destruction, random picks and shuffles, colour channel edits,
 * reflective component copies and delayed callbacks. Pointer helpers read the Input System's
 * current pointer and convert it through CameraController's camera. Delayed work runs either as a
 * coroutine on a given MonoBehaviour or as a Task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;


namespace Utilities
{
public static class AnimatorExtensions
{
  public static bool HasParameter(this Animator animator, string paramName)
  {
    foreach (var param in animator.parameters)
    {
      if (param.name == paramName)
        return true;
    }

    return false;
  }
}

public static class DictionaryExtensions
{
  public static bool HasNullKeys<TKey, TValue>(this Dictionary<TKey, TValue> dictionary) where TKey : UnityEngine.Object
  {
    foreach (var key in dictionary.Keys)
    {
      // Unity's overloaded equality makes destroyed objects compare equal to null, so this finds
      // keys whose objects were destroyed.
      if (key == null)
      {
        return true;
      }
    }

    return false;
  }

  public static void RemoveNullKeys<TKey, TValue>(this Dictionary<TKey, TValue> dictionary) where TKey : UnityEngine.Object
  {
    if (!dictionary.HasNullKeys())
    {
      return;
    }
    // Iterating over a snapshot is required because removing from a Dictionary while enumerating
    // its Keys throws.
    foreach (var key in dictionary.Keys.ToArray())
    {
      if (key == null)
      {
        dictionary.Remove(key);
      }
    }
  }
}

public static class MeshExtensions
{
  public static void DrawDebug(this Mesh mesh, Color color)
  {
    // Each group of three indices is one triangle; vertices are used as stored, so lines are drawn
    // in world space at the mesh's local coordinates.
    for (var i = 0; i < mesh.triangles.Length; i += 3)
    {
      Debug.DrawLine(mesh.vertices[mesh.triangles[i]], mesh.vertices[mesh.triangles[i + 1]], color);
      Debug.DrawLine(mesh.vertices[mesh.triangles[i + 1]], mesh.vertices[mesh.triangles[i + 2]], color);
      Debug.DrawLine(mesh.vertices[mesh.triangles[i + 2]], mesh.vertices[mesh.triangles[i]], color);
    }
  }

  public static bool IsContainsPoint(this Mesh mesh, Vector2 point)
  {
    for (var i = 0; i < mesh.triangles.Length; i += 3)
    {
      // Returns at the first triangle that accepts the point; a mesh with no triangles gives
      // false.
      if (point.PointInTriangle2D(mesh.vertices[mesh.triangles[i]],
            mesh.vertices[mesh.triangles[i + 1]],
            mesh.vertices[mesh.triangles[i + 2]]))
      {
        return true;
      }
    }

    return false;
  }
}

public static class RectTransformExtensions
{
  public static bool IsPointerInRect(this RectTransform rectTransform)
  {
    return IsPointInRect(rectTransform, Helpers.GetMouseWorldPosition2D());
  }

  public static bool IsPointInRect(this RectTransform rectTransform, Vector2 point)
  {
    return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, point);
  }

  public static Vector3 GetClosestPointToRect(this RectTransform rectTransform, Vector3 position)
  {
    // world corners 0 is bottom left corner and 2 is top right corner 
    Vector3[] corners = new Vector3[4];
    rectTransform.GetWorldCorners(corners);
    // Example: a rect spanning (0,0) to (4,2) maps position (5,-1) to (4,0); the answer is a
    // Vector2, so the returned z is 0.
    Vector2 min = corners[0];
    Vector2 max = corners[2];
    Vector2 answer = position;

    answer.x = Mathf.Clamp(answer.x, min.x, max.x);
    answer.y = Mathf.Clamp(answer.y, min.y, max.y);
    return answer;
  }
}

public static class SpriteRendererExtensions
{
  public static void SetVisibleAnim(this SpriteRenderer s, bool isVisible, float duration)
  {
    if (isVisible)
    {
      // The object is activated before the fade so the fade-in can be seen; the fade starts from
      // the current alpha.
      s.gameObject.SetActive(true);

      s.DOFade(1f, duration);
    }
    else
    {
      // Deactivation waits for the fade-out to complete, so the sprite stays active while it
      // fades.
      s.DOFade(0f, duration)
        .OnComplete(() => s.gameObject.SetActive(false));
    }
  }
}

public static class TransformExtensions
{
  public static void DestroyChildren(this Transform t)
  {
    // Application.isEditor is also true in editor play mode. DestroyImmediate detaches children
    // during the foreach, which can skip siblings, so the while repeats until none remain, for at
    // most 1001 passes.
    if (Application.isEditor)
    {
      var infLoop = 0;
      while (t.childCount > 0)
      {
        foreach (Transform child in t)
        {
          UnityEngine.Object.DestroyImmediate(child.gameObject);
        }

        infLoop++;
        if (infLoop > 1000)
        {
          Debug.LogWarning("Editor Warning: executor failed to destroy all children.");
          break;
        }
      }
    }
    else
    {
      // Destroy takes effect after the current frame, so children stay attached and the foreach
      // visits them all.
      foreach (Transform child in t)
      {
        UnityEngine.Object.Destroy(child.gameObject);
      }
    }
  }
}

public static class CollectionExtensions
{
  public static T GetRandomElement<T>(this IList<T> list)
  {
    // The integer Range excludes its upper bound, so the indices run from 0 to Count - 1; an empty
    // list has no valid index.
    return list[UnityEngine.Random.Range(0, list.Count)];
  }

  public static T GetRandomElementExcept<T>(this IList<T> list, IEnumerable<T> except)
  {
    // If every element is excluded, the filtered list is empty, and so is the list the pick is
    // made from.
    return list.Where(x => !except.Contains(x)).ToList().GetRandomElement();
  }

  /// <summary>
  /// Shuffles in place (Fisher-Yates).
  /// </summary>
  public static void Shuffle<T>(this IList<T> list)
  {
    for (int i = list.Count - 1; i > 0; i--)
    {
      // j spans 0..i inclusive, so an element may stay in place; for three items i takes 2 then 1.
      int j = UnityEngine.Random.Range(0, i + 1);
      (list[i], list[j]) = (list[j], list[i]);
    }
  }

  /// <summary>
  /// A one-element list, or an empty one for a missing object.
  /// </summary>
  public static List<GameObject> ToListSafe(this GameObject gameObject)
  {
    return gameObject != null ? new List<GameObject> { gameObject } : new List<GameObject>();
  }
}

public static class Helpers
{
  public static Vector2 GetPointerPosition()
  {
    return UnityEngine.InputSystem.Pointer.current.position.ReadValue();
  }

  public static Vector3 GetMouseWorldPosition()
  {
    return CameraController.Instance.Camera.ScreenToWorldPoint(GetPointerPosition());
  }

  public static Vector3 GetMouseWorldPositionZeroZ()
  {
    var mousePos = CameraController.Instance.Camera.ScreenToWorldPoint(GetPointerPosition());
    mousePos.z = 0;
    return mousePos;
  }

  public static Vector2 GetMouseWorldPosition2D()
  {
    // The implicit conversion to Vector2 drops z.
    return GetMouseWorldPosition();
  }

  public static bool Approximately(this float a, float b, float epsilon = 0.001f)
  {
    // The comparison is strict: 1.0 and 1.0005 match, while 1.0 and 1.002 do not.
    return Mathf.Abs(a - b) < epsilon;
  }

  public static void SetColor(this Image image, RGBA channel, float value)
  {
    // Color is a struct, so it is changed as a copy and assigned back to take effect.
    image.color = SetColor(image.color, channel, value);
  }

  public static void SetColor(this SpriteRenderer sprite, RGBA channel, float value)
  {
    sprite.color = SetColor(sprite.color, channel, value);
  }

  public static void SetColor(this TextMeshProUGUI text, RGBA channel, float value)
  {
    text.color = SetColor(text.color, channel, value);
  }

  public static Color SetColor(this Color color, RGBA channel, float value)
  {
    switch (channel)
    {
      case RGBA.Red: color.r = value; break;
      case RGBA.Green: color.g = value; break;
      case RGBA.Blue: color.b = value; break;
      case RGBA.Alpha: color.a = value; break;
      default: Debug.LogError("Invalid color channel!"); break;
    }

    return color;
  }

  public static Component CopyComponent(Component original, GameObject destination)
  {
    System.Type type = original.GetType();
    Component copy = destination.AddComponent(type);


    // Copied fields can be restricted with BindingFlags
    FieldInfo[] fields = type.GetFields();
    foreach (FieldInfo field in fields)
    {
      field.SetValue(copy, field.GetValue(original));
    }

    return copy;
  }

  public static void PlayRandomEffectSoundFromArray(AudioClip[] sounds)
  {
    // An empty array returns without playing anything.
    if (sounds.Length == 0)
    {
      return;
    }

    AudioSystem.Instance.PlayEffectSound(sounds[UnityEngine.Random.Range(0, sounds.Length)]);
  }


  public static void DoAfterSeconds(this MonoBehaviour owner, Action action, float time)
  {
    owner.StartCoroutine(DoAfterSecondsCoroutine(action, time));
  }

  private static IEnumerator DoAfterSecondsCoroutine(Action action, float time)
  {
    yield return time.WaitRoutine();

    action?.Invoke();
  }

  public static void DoOnEndOfFrame(this MonoBehaviour owner, Action action)
  {
    owner.StartCoroutine(DoOnEndOfFrameCoroutine(action));
  }

  private static IEnumerator DoOnEndOfFrameCoroutine(Action action)
  {
    // Waits until the current frame has finished rendering before it runs the action.
    yield return new WaitForEndOfFrame();

    action?.Invoke();
  }
}

[Serializable]
public class ListWrapper<T>
{
  /// <summary>
  /// Unity cannot serialize a list of lists directly, so a [Serializable] class with a public list
  /// field lets nested lists serialize.
  /// </summary>
  public List<T> _list = new List<T>();

  public bool Contains(T element) => _list.Contains(element);

  public void Add(T element)
  {
    _list.Add(element);
  }

  public int Count => _list.Count;

  public T this[int key]
  {
    get => _list[key];

    set => _list[key] = value;
  }
}

public class ObjectCallback
{
  public MonoBehaviour SetBehaviour { get; }
  public float SetDelay { get; }

  public ObjectCallback(float setDelay)
  {
    this.SetDelay = setDelay;
  }

  public ObjectCallback(MonoBehaviour setBehavior, float setDelay)
  {
    this.SetDelay = setDelay;
    this.SetBehaviour = setBehavior;
  }

  public ObjectCallback OnComplete(Action action)
  {
    // The coroutine path waits in scaled time, while the Task path waits in real milliseconds, so
    // a 1.5 s delay becomes 1500 ms there.
    if (SetBehaviour != null) return MonoCallback(action);

    // The task is not awaited, so OnComplete returns at once. Chained calls each start their delay
    // when called, not after the previous action runs.
    _ = AsyncCallback(action);
    return new ObjectCallback(SetDelay);
  }

  private ObjectCallback MonoCallback(Action action)
  {
    IEnumerator MonoCo()
    {
      yield return new WaitForSeconds(SetDelay);
      action?.Invoke();
    }

    SetBehaviour.StartCoroutine(MonoCo());
    return new ObjectCallback(SetBehaviour, SetDelay);
  }

  private async Task<ObjectCallback> AsyncCallback(Action action)
  {
    await Task.Delay((int)(SetDelay * 1000));
    action?.Invoke();
    return new ObjectCallback(SetDelay);
  }
}
}
