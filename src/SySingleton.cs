using UnityEngine;

/// <summary>
/// One component of T for the whole app, made on first use on an object of the type's name that
/// survives scene loads. A destroyed instance is made again on the next use.
/// </summary>
public class SySingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get { return GetInstance(); }
    }

    public static T GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<T>();
            if (instance == null)
            {
                var obj = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(obj);
                instance = obj.AddComponent<T>();
            }
        }
        return instance;
    }
}
