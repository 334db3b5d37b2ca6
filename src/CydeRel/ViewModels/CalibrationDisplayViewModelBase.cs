/*
 * Abstract base for the calibration visualizer view models: it holds the capture zones that
 * subclasses register and declares accessors for the inboard and outboard zones.
 * WandWorldCaptureZone splits a floor rectangle in millimetres into sub-zones. WandCaptureZone
 * splits an image rectangle in pixels into sub-zones and projects each zone's corners to the world
 * through a supplied mapping. Both build at most one level of children, because every child is
 * built with subdivision turned off.
 */
using System.Collections.Generic;
using CommonNet.Math;
using UnityEngine;

namespace CydeRel.ViewModels
{
    internal abstract class CalibrationDisplayViewModelBase: ViewModelBase
    {
        /// <summary>
        /// Subclasses turn a received wand sample set into the points to draw.
        /// </summary>
        protected abstract List<Vector3D> CalculateDrawPoints(CameraCalibrationNet.Calibration.WandSampleSet sampleSet);
        /// <summary>
        /// The base constructor creates this list empty; subclass constructors add their zones
        /// after it runs.
        /// </summary>
        protected readonly List<IWandCaptureZone> captureZones;

        /// <summary>
        /// The inboard and outboard subclasses each implement one of these accessors and throw
        /// NotSupportedException from the other.
        /// </summary>
        public    abstract  WandWorldCaptureZone GetOutboardWandWorldCaptureZone();
        public    abstract (WandCaptureZone left,WandCaptureZone right) GetInboardWandCaptureZones();
        public bool IsComplete { get; set; }

        private string displayName;
        /// <summary>
        /// Setting the name raises PropertyChanged for "DisplayName", so bound views refresh.
        /// </summary>
        public override string DisplayName
        {
            get => displayName;
            protected set
            {
                displayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// This assignment raises PropertyChanged before any handler can have been attached.
        /// </summary>
        public CalibrationDisplayViewModelBase()
        {
            DisplayName   = "Calibration Visualizer";
            captureZones = new List<IWandCaptureZone>();
        }

        /// <summary>
        /// StartPosition and EndPosition hold (X, Z) pairs; Width runs along Z and Height along X.
        /// </summary>
        public class WandWorldCaptureZone : IWandCaptureZone
        {
            public ImagePoint                  StartPosition     { get; }
            public double                      Width             { get; }
            public double                      Height            { get; }
            public List<WandWorldCaptureZone>  CaptureZones      { get; }
            public int                         SampleCountThreshold    { get; }

            public ImagePoint EndPosition { get; set; }

            public WandWorldCaptureZone(double startZMillimeters,double startXMillimeters,double widthMillimeters,double heightMillimeters, int numSubDivsWidth,int numSubDivsHeight,int threshold)
            {
                SampleCountThreshold = threshold;
                StartPosition        = new ImagePoint(startXMillimeters,startZMillimeters);
                // The end corner is inclusive, hence the minus one on each axis.
                EndPosition          = new ImagePoint(startXMillimeters + heightMillimeters-1, startZMillimeters + widthMillimeters-1);
                Width                = widthMillimeters;
                Height               = heightMillimeters;
                CaptureZones         = new List<WandWorldCaptureZone>();
                // These divisions run before the check below. With zero divisions, double division
                // gives infinity or NaN rather than throwing, and the values then go unused.
                double singleSubZoneWidth = widthMillimeters / numSubDivsWidth;
                double singleSubZoneHeight = heightMillimeters / numSubDivsHeight;
                // Children are built with zero divisions, so this check stops the recursion after
                // one level.
                if (numSubDivsWidth > 0 && numSubDivsHeight > 0)
                {
                    for (int height = 0; height < numSubDivsHeight; height++)
                    {
                        for (int width = 0; width < numSubDivsWidth; width++)
                        {
                            // Example, outboard zone (-900, -1350, 1800, 2400, 12, 16): each child
                            // is 150 by 150, and column 1, row 0 starts at Z -750, X -1350.
                            var zone = new WandWorldCaptureZone(startZMillimeters+width*singleSubZoneWidth, startXMillimeters + height*singleSubZoneHeight, singleSubZoneWidth, singleSubZoneHeight, 0, 0,threshold);
                            CaptureZones.Add(zone);
                        }
                    }
                }
            }
  
            public void Reset() { }

            public List<GameObject> GetAllZoneShapes()
            {
                return new();
            }
        }

        /// <summary>
        /// TopLeft and BottomRight are pixel corners; the four world positions are the zone's
        /// corners projected to world Y = -2900.
        /// </summary>
        public class WandCaptureZone : IWandCaptureZone
        {
            public ImagePoint                  TopLeft           { get; }
            public double                      Width             { get; }
            public double                      Height            { get; }
            public List<WandCaptureZone>       CaptureZones      { get; }
            public int                         SampleCountThreshold    { get; }

            public ImagePoint BottomRight { get; set; }
            public Vector3D TopLeftWorldPosition { get; set; }
            public Vector3D BottomRightWorldPosition { get; set; }
            public Vector3D TopRightWorldPosition { get; set; }
            public Vector3D BottomLeftWorldPosition { get; set; }

            /// <summary>
            /// cameraImageToWorldFunc takes an image point and a world Y and returns the world
            /// point on that plane.
            /// </summary>
            public WandCaptureZone(double startXPixelPoint,double startYPixelPoint,double widthInPixels,double heightInPixels, bool createSubZones, System.Func<ImagePoint,double,Vector3D> cameraImageToWorldFunc, int threshold)
            {
                SampleCountThreshold = threshold;
                TopLeft              = new ImagePoint(startXPixelPoint , startYPixelPoint);
                BottomRight          = new ImagePoint(startXPixelPoint + widthInPixels-1 , startYPixelPoint + heightInPixels-1);
                Width                = widthInPixels;
                Height               = heightInPixels;
                CaptureZones         = new List<WandCaptureZone>();
                
                // The split is fixed at 5 columns by 4 rows whatever the zone size, so a full 2592
                // x 2048 image gives children of 518.4 by 512 pixels.
                int NumSubDivsWidth =5;
                int NumSubDivsHeight =4;
               
                double singleSubZoneWidth = widthInPixels / NumSubDivsWidth;
                double singleSubZoneHeight = heightInPixels / NumSubDivsHeight;
                // The top-right and bottom-left corners are formed from the inclusive bottom-right
                // pixel and the start pixel.
                TopLeftWorldPosition = cameraImageToWorldFunc.Invoke(TopLeft, -2900);
                BottomRightWorldPosition = cameraImageToWorldFunc.Invoke(BottomRight, -2900);
                TopRightWorldPosition =cameraImageToWorldFunc.Invoke(new ImagePoint(BottomRight.X, startYPixelPoint), -2900);
                BottomLeftWorldPosition= cameraImageToWorldFunc.Invoke( new ImagePoint(startXPixelPoint, BottomRight.Y), -2900);
                if (createSubZones)
                {
                    for (int height = 0; height < NumSubDivsHeight; height++)
                    {
                        for (int width = 0; width < NumSubDivsWidth; width++)
                        {
                            // Children pass false along with the same mapping and threshold, so
                            // each top-level zone gets exactly 20 children and those get none.
                            var zone = new WandCaptureZone(startXPixelPoint + width*singleSubZoneWidth, startYPixelPoint + height*singleSubZoneHeight, singleSubZoneWidth, singleSubZoneHeight, false,cameraImageToWorldFunc,threshold);
                            CaptureZones.Add(zone);
                        }
                    }
                }
            }
            
            public void Reset() { }
            
            public List<GameObject> GetAllZoneShapes()
            {
                return new();
            }
        }
        
        /// <summary>
        /// Common shape for both zone types, so both can share the captureZones list.
        /// </summary>
        protected interface IWandCaptureZone
        {
            void Reset();
            List<GameObject> GetAllZoneShapes();
        }
    }
}
