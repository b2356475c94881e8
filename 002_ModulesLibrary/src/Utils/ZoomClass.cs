using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace ModulesLibrary.utils
{
    /// <summary>
    /// Sets the active view either to fit a window, or to a center point with an optional scale
    /// factor.
    /// </summary>
    public class ZoomClass
    {
        /// <summary>
        /// All-zero pMin and pMax mean the drawing extents are used. A pCenter farther than 0.01
        /// from the origin switches to center mode and makes the view size drive the window. A
        /// dFactor with magnitude above 0.01 scales the width and height.
        /// </summary>
        public static void Zoom(Point3d pMin, Point3d pMax, Point3d pCenter, Double dFactor)
        {
            // Get the current document and database
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            // CVPORT 1 in a layout means paper space itself is active rather than a floating
            // viewport. This decides which set of extents applies.
            int nCurVport = Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CVPORT"));

            // Use the extents of model space or paper space when no points are given
            if (acCurDb.TileMode)
            {
                // Only when both points are the default origin are the extents substituted, so a
                // window that really ends at the origin still works.
                if (pMin.Equals(new Point3d()) && pMax.Equals(new Point3d()))
                {
                    pMin = acCurDb.Extmin;
                    pMax = acCurDb.Extmax;
                }
            }
            else if (nCurVport == 1)
            {
                if (pMin.Equals(new Point3d()) && pMax.Equals(new Point3d()))
                {
                    pMin = acCurDb.Pextmin;
                    pMax = acCurDb.Pextmax;
                }
            }
            else
            {
                // Inside a floating viewport the model-space extents are used.
                if (pMin.Equals(new Point3d()) && pMax.Equals(new Point3d()))
                {
                    pMin = acCurDb.Extmin;
                    pMax = acCurDb.Extmax;
                }
            }

            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                try
                {
                    // Get the current view
                    using (ViewTableRecord acView = acDoc.Editor.GetCurrentView())
                    {
                        Extents3d eExtents;

                        // Translate WCS coordinates to DCS
                        Matrix3d matWCS2DCS = Matrix3d.PlaneToWorld(acView.ViewDirection);
                        // The view's DCS is built from the view direction, then moved to the
                        // target, then rotated by the negative twist. The inverse is applied later
                        // to go from WCS to DCS.
                        matWCS2DCS = Matrix3d.Displacement(acView.Target - Point3d.Origin) * matWCS2DCS;
                        matWCS2DCS = Matrix3d.Rotation(-acView.ViewTwist, acView.ViewDirection, acView.Target) * matWCS2DCS;

                        // If a center point is specified, define the min and max point
                        // of the extents for Center and Scale modes
                        if (pCenter.DistanceTo(Point3d.Origin) > 0.01)
                        {
                            // In center mode a window the size of the current view is built around
                            // pCenter.
                            pMin = new Point3d(pCenter.X - (acView.Width / 2), pCenter.Y - (acView.Height / 2), 0);
                            pMax = new Point3d((acView.Width / 2) + pCenter.X, (acView.Height / 2) + pCenter.Y, 0);
                        }

                        // Create an extents object using a line
                        using (Line acLine = new Line(pMin, pMax))
                        {
                            // A temporary Line is used only so its Bounds give the ordered min and
                            // max corners of the two points.
                            eExtents = new Extents3d( acLine.Bounds.Value.MinPoint, acLine.Bounds.Value.MaxPoint );
                        }

                        // Calculate the ratio between the width and height of the current view
                        double dViewRatio;
                        dViewRatio = (acView.Width / acView.Height);

                        // Tranform the extents of the view
                        matWCS2DCS = matWCS2DCS.Inverse();
                        eExtents.TransformBy(matWCS2DCS);

                        double dWidth;
                        double dHeight;
                        Point2d pNewCentPt;

                        // Check to see if a center point was provided (Center and Scale modes)
                        if (pCenter.DistanceTo(Point3d.Origin) > 0.01)
                        {
                            dWidth = acView.Width;
                            dHeight = acView.Height;

                            // The center is moved into DCS only when dFactor is effectively zero.
                            // With a scale factor it is used as given.
                            if (Math.Abs(dFactor) < 0.01) // if a center point and magnification is specified
                                pCenter = pCenter.TransformBy(matWCS2DCS);

                            pNewCentPt = new Point2d(pCenter.X, pCenter.Y);
                        }
                        else
                        {
                            // Calculate the new width, height, and center point of the view
                            dWidth = eExtents.MaxPoint.X - eExtents.MinPoint.X;
                            dHeight = eExtents.MaxPoint.Y - eExtents.MinPoint.Y;
                            pNewCentPt = new Point2d(((eExtents.MaxPoint.X + eExtents.MinPoint.X) * 0.5),
                                                     ((eExtents.MaxPoint.Y + eExtents.MinPoint.Y) * 0.5));
                        }

                        // The height is widened to match the view's aspect ratio so the whole
                        // width fits. For example, width 200 with ratio 2 and height 50 becomes
                        // height 100. A taller window keeps its own height.
                        if (dWidth > (dHeight * dViewRatio)) dHeight = dWidth / dViewRatio;

                        // if a scale factor is specified, modify the width, height, and center point
                        // to zoom to the scale and position requested
                        if (Math.Abs(dFactor) > 0.01)
                        {
                            // Without a scale factor the width and height are never applied, and
                            // only the center moves.
                            acView.Height = dHeight * dFactor;
                            acView.Width = dWidth * dFactor;
                        }

                        acView.CenterPoint = pNewCentPt;

                        acDoc.Editor.SetCurrentView(acView);
                    }

                    acTrans.Commit();
                }
                catch (Exception exception)
                {
                    acTrans.Abort();
                    Logger.Error(exception);
                }
            }
        }
    }
}
