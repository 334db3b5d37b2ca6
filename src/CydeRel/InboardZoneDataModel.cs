/*
 * Divides the inboard camera image into a row-major grid of pixel cells and projects each cell's
 * four corners onto the world plane Y = -2900. The projection goes through a caller-supplied
 * image-to-world function, such as one of the CameraToWorldProcessor mappings. The constructor
 * does all the work once, and the list it exposes is read-only; cell (row, column) sits at index
 * row × columns + column.
 */
using System;
using System.Collections.Generic;
using CommonNet.Math;

namespace CydeRel
{
    class InboardZoneDataModel
    {
        /// <summary>
        /// Filled in the constructor: 5 × 3 = 15 cells for Falcon, otherwise 5 × 4 = 20.
        /// </summary>
        public readonly IReadOnlyList<InboardSubZonePolygon> InboardSubZonePolygons;

        private int numSubDivisionsWidth = 0;
        private int numSubDivisionsHeight = 0;
        private const double WidthPixels = 2592;
        private const double HeightPixels = 2048;

        /// <summary>
        /// Every corner is projected to this world Y value.
        /// </summary>
        private const int WorldHeight = -2900;

        private const int GchNumberOfSubDivisionsWidth = 5;
        private const int GchNumberOfSubDivisionsHeight = 4;
        private const int FalconNumberOfSubDivisionsWidth = 5;
        private const int FalconNumberOfSubDivisionsHeight = 3;

        public InboardZoneDataModel(Func<ImagePoint,double,Vector3D> cameraImageToWorldFunc, bool isFalcon)
        {
            numSubDivisionsWidth  = isFalcon ? FalconNumberOfSubDivisionsWidth : GchNumberOfSubDivisionsWidth;
            numSubDivisionsHeight = isFalcon ? FalconNumberOfSubDivisionsHeight : GchNumberOfSubDivisionsHeight;

            // Example, non-Falcon: cells are 2592 / 5 = 518.4 by 2048 / 4 = 512 pixels. Falcon
            // rows are 2048 / 3 ≈ 682.67 pixels tall.
            var singleSubZoneWidth  = WidthPixels / numSubDivisionsWidth;
            var singleSubZoneHeight = HeightPixels / numSubDivisionsHeight;
            
            List<InboardSubZonePolygon> inboardSubZonePolygons = new List<InboardSubZonePolygon>();

            for (int height = 0; height < numSubDivisionsHeight; height++)
            {
                for (int width = 0; width < numSubDivisionsWidth; width++)
                {
                    var startXPixelPoint   = width * singleSubZoneWidth;
                    var startYPixelPoint   = height * singleSubZoneHeight;
                    var startPixelPoint = new ImagePoint(startXPixelPoint, startYPixelPoint);
                    
                    // The end pixel is inclusive, hence the minus one. Column 1, row 0 of the
                    // non-Falcon grid runs from (518.4, 0) to (1035.8, 511).
                    var EndXPixel       = startXPixelPoint + singleSubZoneWidth - 1;
                    var EndYPixel       = startYPixelPoint + singleSubZoneHeight - 1;
                    var BottomRight     = new ImagePoint(EndXPixel, EndYPixel);
                    // The corners reach the struct as top-left, bottom-right, top-right,
                    // bottom-left, which is the order of its constructor parameters.
                    var TopLeftWorldPosition = cameraImageToWorldFunc.Invoke(startPixelPoint, WorldHeight);
                    var BottomRightWorldPosition = cameraImageToWorldFunc.Invoke( BottomRight, WorldHeight);
                    var TopRightWorldPosition = cameraImageToWorldFunc.Invoke( new ImagePoint(BottomRight.X, startYPixelPoint), WorldHeight);
                    var BottomLeftWorldPosition = cameraImageToWorldFunc.Invoke(new ImagePoint(startXPixelPoint, BottomRight.Y), WorldHeight);
                    var data = new InboardSubZonePolygon(TopLeftWorldPosition, BottomRightWorldPosition, TopRightWorldPosition, BottomLeftWorldPosition);
                    inboardSubZonePolygons.Add(data);
                }
            }

            InboardSubZonePolygons = inboardSubZonePolygons;
        }

        /// <summary>
        /// Holds one cell's projected corners; the fields are readonly, so a cell can't change once
        /// built.
        /// </summary>
        public readonly struct InboardSubZonePolygon
        {
            public readonly Vector3D TopLeftWorldPositionMillimeters;
            public readonly Vector3D BottomRightWorldPositionMillimeters;
            public readonly Vector3D TopRightWorldPositionMillimeters;
            public readonly Vector3D BottomLeftWorldPositionMillimeters;
            public InboardSubZonePolygon(Vector3D topLeftWorldPositionMillimeters, Vector3D bottomRightWorldPositionMillimeters, Vector3D topRightWorldPositionMillimeters, Vector3D bottomLeftWorldPositionMillimeters)
            {
                TopLeftWorldPositionMillimeters = topLeftWorldPositionMillimeters;
                BottomRightWorldPositionMillimeters = bottomRightWorldPositionMillimeters;
                TopRightWorldPositionMillimeters = topRightWorldPositionMillimeters;
                BottomLeftWorldPositionMillimeters = bottomLeftWorldPositionMillimeters;
            }
        }
    }
}
