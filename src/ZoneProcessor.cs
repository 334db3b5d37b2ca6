/*
 * Converts zone measurements given as double millimeters into float-based Unity vectors and wraps
 * them in immutable structs. GetSubZone builds a rectangle description from a size and two corner
 * points. GetSubZonePolygon builds a four-corner shape from three-element coordinate arrays.
 * Neither checks that the values agree with one another.
 */
using UnityEngine;

public static class ZoneProcessor
{
    /// <summary>
    /// Each double is narrowed to float, which keeps about seven significant digits: 123456.789 mm
    /// is stored as 123456.7890625.
    /// </summary>
    public static SubZone GetSubZone(double widthMillimeter, double heightMillimeter, double startPositionXMillimeter, double startPositionYMillimeter, double endPositionXMillimeter, double endPositionYMillimeter)
    {
        return new SubZone((float)widthMillimeter, (float)heightMillimeter, new Vector2((float)startPositionXMillimeter, (float)startPositionYMillimeter), new Vector2((float)endPositionXMillimeter, (float)endPositionYMillimeter));
    }

    /// <summary>
    /// Each array must hold at least three elements, read as x, y, z; extra elements are ignored,
    /// and a shorter array throws IndexOutOfRangeException. Corners arrive as top-left,
    /// bottom-right, top-right, bottom-left, and the constructor takes them in that same order.
    /// </summary>
    public static SubZonePolygon GetSubZonePolygon(double[] topLeftWorldPositionMillimeters, double[] bottomRightWorldPositionMillimeters, double[] topRightWorldPositionMillimeters, double[] bottomLeftWorldPositionMillimeters)
    {
        var topLeftWorldPositionMillimetersVector3 = new Vector3((float)topLeftWorldPositionMillimeters[0], (float)topLeftWorldPositionMillimeters[1], (float)topLeftWorldPositionMillimeters[2]); 
        var bottomRightWorldPositionMillimetersVector3 = new Vector3((float)bottomRightWorldPositionMillimeters[0], (float)bottomRightWorldPositionMillimeters[1], (float)bottomRightWorldPositionMillimeters[2]);
        var topRightWorldPositionMillimetersVector3 = new Vector3((float)topRightWorldPositionMillimeters[0], (float)topRightWorldPositionMillimeters[1], (float)topRightWorldPositionMillimeters[2]);
        var bottomLeftWorldPositionMillimetersVector3 = new Vector3((float)bottomLeftWorldPositionMillimeters[0], (float)bottomLeftWorldPositionMillimeters[1], (float)bottomLeftWorldPositionMillimeters[2]);

        return new SubZonePolygon(topLeftWorldPositionMillimetersVector3, bottomRightWorldPositionMillimetersVector3, topRightWorldPositionMillimetersVector3, bottomLeftWorldPositionMillimetersVector3);
    }
    
    /// <summary>
    /// Width and height are stored as given, not derived from the start and end points.
    /// </summary>
    public readonly struct SubZone
    {
        public readonly float WidthMillimeter;
        public readonly float HeightMillimeter;
        public readonly Vector2 StartPositionMillimeter;
        public readonly Vector2 EndPositionMillimeter;

        public SubZone(float widthMillimeter, float heightMillimeter, Vector2 startPositionMillimeter, Vector2 endPositionMillimeter)
        {
            WidthMillimeter = widthMillimeter;
            HeightMillimeter = heightMillimeter;
            StartPositionMillimeter = startPositionMillimeter;
            EndPositionMillimeter = endPositionMillimeter;
        }
    }

    /// <summary>
    /// Corners are plain stored vectors; no ordering or planarity is enforced.
    /// </summary>
    public readonly struct SubZonePolygon
    {
        public readonly Vector3 TopLeftWorldPositionMillimeters;
        public readonly Vector3 BottomRightWorldPositionMillimeters;
        public readonly Vector3 TopRightWorldPositionMillimeters;
        public readonly Vector3 BottomLeftWorldPositionMillimeters;

        public SubZonePolygon(Vector3 topLeftWorldPositionMillimeters, Vector3 bottomRightWorldPositionMillimeters, Vector3 topRightWorldPositionMillimeters, Vector3 bottomLeftWorldPositionMillimeters)
        {
            TopLeftWorldPositionMillimeters = topLeftWorldPositionMillimeters;
            BottomRightWorldPositionMillimeters = bottomRightWorldPositionMillimeters;
            TopRightWorldPositionMillimeters = topRightWorldPositionMillimeters;
            BottomLeftWorldPositionMillimeters = bottomLeftWorldPositionMillimeters;
        }
    }
}
