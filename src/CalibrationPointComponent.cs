/*
 * Pooled calibration point marker, tagged inboard or outboard, whose material the pool resets.
 */
using UnityEngine;

public class CalibrationPointComponent : MonoBehaviour, IPoolable
{
    public CalibrationPointType calibrationPointType = CalibrationPointType.Outboard;

    [SerializeField] private Material[] materials;

    public enum CalibrationPointType
    {
        Inboard,
        Outboard
    }

    public Transform GetTransform() => transform;

    public void InitializePooledObject(bool isObjectActive)
    {
        gameObject.SetActive(isObjectActive);
        // Index 4 requires at least five assigned materials; each pooling call restores that one.
        transform.GetComponent<MeshRenderer>().material = materials[4];
    }
}
