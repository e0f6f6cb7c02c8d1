using UnityEngine;

/// <summary>
/// One instance per scene, reachable as Instance once its Awake has run.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    public static T Instance { get; private set; }

    protected virtual void Awake()
    {
        Instance = (T)this;
    }
}
