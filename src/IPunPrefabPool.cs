/*
 * A pool that creates objects from a prefab id at a given position and rotation, and takes them
 * back through Destroy.
 */
using UnityEngine;

public interface IPunPrefabPool {
    GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
    void Destroy(GameObject gameObject);
}
