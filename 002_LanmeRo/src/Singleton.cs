using UnityEngine;

/// <summary>
/// Gives one component of type T for the whole run, on an object of its own made on first use.
/// </summary>
public static class Singleton<T> where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                var holder = new GameObject(typeof(T).Name);
                Object.DontDestroyOnLoad(holder);
                _instance = holder.AddComponent<T>();
            }
            return _instance;
        }
    }
}

/// <summary>
/// A component with no behaviour of its own, that code outside any scene object uses to run coroutines.
/// </summary>
public class GlobalMonoBehaviour : MonoBehaviour
{
}
