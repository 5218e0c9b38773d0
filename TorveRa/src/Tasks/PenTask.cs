/*
 * Lets a user draw freehand 3D strokes with the right controller. While the trigger is held,
 * controller positions are appended to PolyLine once they move far enough from the last kept
 * point, and a dynamic preview polyline is rebuilt on each call. On release, the stroke is
 * recreated in the user's sketch group and the buffers are reset. FlushTask later removes all such
 * strokes by destroying that group.
 */
using Syverio;
using Rhino.Geometry;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.Collections.Generic;

namespace TorveRa.Tasks
{
    class PenTask : IMDSK_TASK
    {
        int _id;
        /// <summary>
        /// Last point kept in PolyLine; new positions are measured against it.
        /// </summary>
        Point3d DrawingPoint;
        /// <summary>
        /// SketchId is the polyline now shown and SketchIdOld the one it replaces, which is
        /// destroyed right after the new one is created.
        /// </summary>
        Syverio.ID SketchId = new Syverio.ID();
        Syverio.ID SketchIdOld = new Syverio.ID();
        List<Point3d> PolyLine {get;set;} = new List<Point3d>();
        int task_step = -1;

        public PenTask(int usrid){ UserID = usrid; }
        public int UserID { get => _id; set => _id = value; }
        public SyverioTIMStatus Status { get; set; }
        public SelectionType selectiontype { get; set; }

        private int getStep() { return this.task_step; }
        private void setStep(int st) { this.task_step = st; }

        public void ElaborateInput(bool condition)
        {
            if (!condition) return;

            switch (this.getStep())
            {
                case -1:
                    if (this.Status == SyverioTIMStatus.Active)
                    {
                        this.setStep(0);
                    }
                    break;
                case 0:
                    if (DRAMENIX_Application.AppInstance.rightControllers[UserID].trigger_click)
                    {
                        StartTask();
                        this.setStep(1);
                    }
                    break;
                case 1:
                    Update();
                    if (!DRAMENIX_Application.AppInstance.rightControllers[UserID].trigger_pressed)
                    {
                        this.setStep(2);
                    }
                    break;
                case 2:
                    EndTask();
                    this.setStep(-1);
                    break;
                default:
                    return;
            }
        }
        void StartTask()
        {
            DrawingPoint.X = DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.X;
            DrawingPoint.Y = DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Y;
            DrawingPoint.Z = DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Z;
            // The stroke's first point is the controller position at the click.
            PolyLine.Add(new Point3d(DrawingPoint));
        }

        void Update()
        {
            Point3d tmpDrawingPoint = DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition;

            // Squared distance is compared with 0.000002 divided by the world scale squared,
            // giving a minimum step of about 0.00141 / M00. With M00 = 2 the bound is 0.0000005,
            // so a move of 0.0005 (squared 0.00000025) is skipped, while a move of 0.001 (squared
            // 0.000001) is added.
            if ((tmpDrawingPoint - DrawingPoint).SquareLength > (0.000002) / DRAMENIX_Application.AppInstance.WorldScale.M00 / DRAMENIX_Application.AppInstance.WorldScale.M00)
            {
                DrawingPoint = tmpDrawingPoint;
                PolyLine.Add(new Point3d(DrawingPoint));
            }

            // A polyline needs two points, so nothing is drawn until the controller has moved past
            // the threshold once; after that the preview is rebuilt on every call, even without a
            // new point.
            if (PolyLine.Count > 1)
            {
                SketchIdOld = SketchId;
                ObjAttributes strokeAttribs = new ObjAttributes(false);
                strokeAttribs.dynamic = true;
                strokeAttribs.color = Globals.UserColor[UserID];
                SketchId = ExtendedViewer.CreatePolyLine(PolyLine, strokeAttribs);
                // Destroying the previous preview after creating the new one keeps a single
                // preview per stroke instead of letting them pile up.
                ExtendedViewer.DestroyObject(SketchIdOld);
            }
        }

        public void EndTask()
        {
            if (PolyLine.Count > 1)
            {
                SketchIdOld = SketchId;

                ObjAttributes strokeAttribs = new ObjAttributes(false);
                // The final stroke goes into the user's sketch group, which FlushTask destroys,
                // and is not marked dynamic as the preview is.
                strokeAttribs.group_id = Globals.getSketchGroupId(UserID);
                strokeAttribs.color = Globals.UserColor[UserID];
                SketchId = ExtendedViewer.CreatePolyLine(PolyLine, strokeAttribs);
                ExtendedViewer.DestroyObject(SketchIdOld);
                
            }
            // Fresh IDs keep the next stroke's first Update from destroying this finished stroke;
            // a one-point stroke is discarded without being drawn.
            PolyLine.Clear();
            SketchId = new Syverio.ID();
            SketchIdOld = new Syverio.ID();
        }

        public bool PreconditionsMet()
        {
            return true;
        }
    }
}
