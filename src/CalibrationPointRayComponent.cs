/*
 * Probes downward from the object's position and notifies every inboard or outboard zone collider
 * beneath it, then removes itself: at once if any zone was hit, otherwise after one second.
 */
using UnityEngine;

public class CalibrationPointRayComponent : MonoBehaviour
{
    /// <summary>
    /// Starts the ray 0.25 units above the object, so a point lying on a zone surface is still
    /// above the collider it should hit.
    /// </summary>
    private Vector3 _heightOffset = new Vector3(0, .25f, 0);
    private Ray _ray;
    private const int DrawDuration = 20;

    private void Awake()
    {
        // Fallback removal after one second; the explicit Destroy below ends the object sooner
        // when a zone was hit.
        Destroy(gameObject, 1f);
        var isSuccessfulRay = false;
        _ray = new Ray(gameObject.transform.position + _heightOffset, Vector3.down);
        Debug.DrawLine(_ray.origin, _ray.origin + _ray.direction, Color.magenta, DrawDuration);

        // RaycastAll reports every collider within 100 units, so overlapping zones are each
        // notified, not just the nearest.
        var hits = Physics.RaycastAll(_ray, 100f);
        for (var index = 0; index < hits.Length; index++)
        {
            var hitCollider = hits[index].collider.gameObject;
            if (hitCollider.GetComponent<InboardCalibrationZoneComponent>())
            {
                hitCollider.GetComponent<InboardCalibrationZoneComponent>().HandleRayIntersection();
                isSuccessfulRay = true;
            }
            else if (hitCollider.GetComponent<OutboardCalibrationZoneComponent>())
            {
                hitCollider.GetComponent<OutboardCalibrationZoneComponent>().HandleRayIntersection();
                isSuccessfulRay = true;
            }
        }

        if (isSuccessfulRay == true)
        {
            Destroy(gameObject);
        }
    }
}
