/*
 * Renders the whole flowsheet from the adaptor's model root into a GDI bitmap and records where
 * each piece of equipment was drawn. The two lookup methods answer from that record, so they
 * return null or Rectangle.Empty until GetBitmap has run, and they reflect the layout of the most
 * recent render.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BelneLia.Ethylene.Downstream
{
    internal class EthylenePlantGraphic : IEthylenePlantGraphic
    {
        private EthylenePlantAdaptor _adaptor;
        /// <summary>
        /// Rebuilt on every GetBitmap call; maps each drawn node to its rectangle in bitmap
        /// coordinates.
        /// </summary>
        private EquipmentDrawDictionary _drawnEquipment;


        internal EthylenePlantGraphic(EthylenePlantAdaptor adaptor)
        {
            this._adaptor = adaptor;
        }

        // This method must return a HBITMAP, so we cannot use simple management on it.
        public IntPtr GetBitmap()
        {
            this._drawnEquipment = new EquipmentDrawDictionary();
            using (EquipmentNodeDrawingSupport drawingSupport = new EquipmentNodeDrawingSupport())
            {
                drawingSupport.LabelStreams = true;
                UnitSizeInfo sizeInfo;
                // A screen graphics context is used only to measure the sheet before any
                // bitmap exists to draw into.
                using (Graphics testGraphics = Graphics.FromHwnd(IntPtr.Zero)) 
                {
                    sizeInfo = drawingSupport.Size(testGraphics, this._adaptor.Model.Root, 0, 0);
                }
                RectangleF sheetSize = drawingSupport.InflateSheet(sizeInfo);

                // Width and height are truncated to whole pixels.
                Bitmap workingImage = new Bitmap((int)sheetSize.Width, (int)sheetSize.Height);

                using (Graphics imageGraphics = Graphics.FromImage(workingImage)) 
                {
                    imageGraphics.FillRectangle(Brushes.White, 0, 0, sheetSize.Width, sheetSize.Height);
                    imageGraphics.SmoothingMode = SmoothingMode.AntiAlias;

                    // Shifts drawing so the sheet's top-left corner lands at pixel (1, 1); for a
                    // sheet starting at X = -20 the origin x is 21.
                    PointF origin = new PointF(1 - sheetSize.X, 1 - sheetSize.Y);
                    drawingSupport.Draw(imageGraphics, origin, this._drawnEquipment, null, this._adaptor.Model.Root, 0, 0);
                }
                // The caller owns the returned GDI handle and must free it; the managed bitmap
                // itself is disposed once the handle copy is made.
                IntPtr hBitmap = workingImage.GetHbitmap();
                workingImage.Dispose();
                return hBitmap;
            }  
        }

        /// <summary>
        /// x and y are pixel coordinates in the most recently returned bitmap.
        /// </summary>
        public string FindUnitOperationName(int x, int y)
        {
            if (this._drawnEquipment == null)
            {
                return null;
            }

            EquipmentNodeBase unitOperation = this._drawnEquipment.FindNodeAtPoint(new Point(x, y));

            return (unitOperation == null ? null : unitOperation.Name);
        }

        public Rectangle GetUnitOperationLocation(string unitOperationName)
        {
            EquipmentNodeBase unitOperation = this._adaptor.Model.FindEquipmentName(unitOperationName);

            if (unitOperation == null || this._drawnEquipment == null)
            {
                return Rectangle.Empty;
            }

            RectangleF location;

            if (!this._drawnEquipment.TryGetValue(unitOperation, out location))
            {
                return Rectangle.Empty;
            }
            // Rounds the stored floating-point rectangle to the nearest whole pixels.
            return Rectangle.Round(location);
        }
    }
}
