/*
 * Builds a row-major grid of rectangular sub-zones over a fixed region of the world floor for the
 * outboard cameras. A Falcon flag chooses the region's origin, size and number of divisions.
 * Unlike the inboard model it works directly in millimetres and calls no projection. Each zone
 * stores its size and its inclusive start and end corners as (X, Z) pairs in an ImagePoint.
 */
using System.Collections.Generic;
using CommonNet.Math;

namespace CydeRel
{
    class OutboardZoneDataModel
    {
        public readonly List<OutboardSubZone> GetOutboardSubZones;

        private const double GchStartZMillimeters = -900;
        private const double GchStartXMillimeters = -1350;
        private const double GchWidthMillimeters = 2048;
        private const double GchHeightMillimeters = 2200;

        private const double FalconStartZMillimeters = -1028;
        private const double FalconStartXMillimeters = -1635;
        private const double FalconWidthMillimeters = 2056;
        private const double FalconHeightMillimeters = 1432;

        private const int GchNumSubDivsWidth = 7;
        private const int GchNumSubDivsHeight = 8;

        private const int FalconNumSubDivsWidth = 5;
        private const int FalconNumSubDivsHeight = 4;

        /// <summary>
        /// Each of these properties reads IsFalcon, so it yields the right values only after the
        /// constructor has set the flag.
        /// </summary>
        private double StartZMillimeters => IsFalcon ? FalconStartZMillimeters : GchStartZMillimeters;
        private double StartXMillimeters => IsFalcon ? FalconStartXMillimeters : GchStartXMillimeters;
        private double WidthMillimeters  => IsFalcon ? FalconWidthMillimeters : GchWidthMillimeters;
        private double HeightMillimeters => IsFalcon ? FalconHeightMillimeters : GchHeightMillimeters;
        private int NumSubDivsWidth => IsFalcon ? FalconNumSubDivsWidth : GchNumSubDivsWidth;
        private int NumSubDivsHeight => IsFalcon ? FalconNumSubDivsHeight : GchNumSubDivsHeight;

        /// <summary>
        /// Starts as true, but the constructor overwrites it with its argument before any dimension
        /// is read.
        /// </summary>
        private readonly bool IsFalcon = true;

        public OutboardZoneDataModel(bool isFalcon)
        {
            IsFalcon = isFalcon;
            // Width spans Z and height spans X. Falcon zones are 2056 / 5 = 411.2 by 1432 / 4 =
            // 358; non-Falcon zones are 2048 / 7 ≈ 292.57 by 2200 / 8 = 275.
            var singleSubZoneWidth  = WidthMillimeters / NumSubDivsWidth;
            var singleSubZoneHeight = HeightMillimeters / NumSubDivsHeight;

            var outboardSubZones = new List<OutboardSubZone>();

            for (int height = 0; height < NumSubDivsHeight; height++)
            {
                for (int width = 0; width < NumSubDivsWidth; width++)
                {
                    // Columns step along Z and rows along X. Falcon column 1, row 0 starts at
                    // (-1635, -616.8) and ends inclusively at (-1278, -206.6).
                    var zStart               = StartZMillimeters + width * singleSubZoneWidth;
                    var xStart               = StartXMillimeters + height * singleSubZoneHeight;
                    var startWorldPosition   = new ImagePoint(xStart, zStart);
                    var endWorldPosition     = new ImagePoint(xStart + singleSubZoneHeight - 1, zStart + singleSubZoneWidth - 1);

                    var subZone = new OutboardSubZone(singleSubZoneWidth, singleSubZoneHeight, startWorldPosition, endWorldPosition);
                    outboardSubZones.Add(subZone);
                    
                }
            }

            GetOutboardSubZones = outboardSubZones;
        }

        /// <summary>
        /// WidthMillimeter and HeightMillimeter hold the per-zone size shared by every zone in the
        /// grid.
        /// </summary>
        public readonly struct OutboardSubZone
        {
            public readonly double WidthMillimeter;
            public readonly double HeightMillimeter;
            public readonly ImagePoint StartPositionMillimeter;
            public readonly ImagePoint EndPositionMillimeter;
            public OutboardSubZone(double widthMillimeter,double heightMillimeter,ImagePoint startPositionMillimeter, ImagePoint endPositionMillimeter)
            {
                WidthMillimeter         = widthMillimeter;
                HeightMillimeter        = heightMillimeter;
                StartPositionMillimeter = startPositionMillimeter;
                EndPositionMillimeter   = endPositionMillimeter;
            }
        }
    }
}
