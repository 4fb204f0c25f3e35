using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Base class for object pooling and reusing.
/// </summary>
public class ObjectPool<T> : MonoBehaviour where T : MonoBehaviour
{
    [SerializeField] T prefab;
    Stack<T> pool = new Stack<T>();

    void Awake()
    {
        if (GetComponent<LayoutElement>() == null) {
            gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
        }
    }

    public T Get() {
        T result;
        if (pool.Count == 0) {
            result = Instantiate(prefab);
        } else {
            result = pool.Pop();
        }
        result.gameObject.SetActive(true);
        return result;
    }

/// <summary>
/// Atention - if you reuse object and set it parent by yourself, you need to re-set this parent to the ObjectPool here
/// </summary>
    public virtual void ReturnObject(T t) {
#if TEST
        if (pool.Count > 0 && object.ReferenceEquals(pool.Peek(), t))
        {
            Debug.LogError("Trying to destroy object that is already released to pool.");
            return;
        }
#endif

        t.gameObject.SetActive(false);
        t.transform.SetParent(transform, false);
        pool.Push(t);
    }
}
