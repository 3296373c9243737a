using UnityEngine;

/// <summary>
/// Instance points at the most recently awakened component and is cleared when that component is destroyed.
/// </summary>
public abstract class StaticInstance<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance { get; private set; }
    protected virtual void Awake() => Instance = this as T;
    protected virtual void OnDestroy()
    {
        if (Instance == this as T) Instance = null;
    }
    protected virtual void OnApplicationQuit() => Destroy(gameObject);
}

public abstract class Singleton<T> : StaticInstance<T> where T : MonoBehaviour
{
    /// <summary>
    /// A second instance does not replace the first, but it stays alive.
    /// </summary>
    protected override void Awake()
    {
        if (Instance != null)
        {
            return;
        }

        base.Awake();
    }
}

public abstract class PersistentSingleton<T> : Singleton<T> where T : MonoBehaviour
{
    /// <summary>
    /// Persistence is applied only when this instance became Instance; a duplicate is destroyed.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (Instance != this as T)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
    }
}
