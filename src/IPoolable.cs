using UnityEngine;

// Each PooledObject must use this interface
public interface IPoolable
{
    /// <summary>
    /// The flag gives the state the object should take when it is initialized for the pool.
    /// </summary>
    void InitializePooledObject(bool isObjectActive);
    Transform GetTransform();
}
