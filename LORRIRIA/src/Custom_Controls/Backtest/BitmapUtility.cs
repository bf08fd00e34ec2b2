/*
 * Renders a WPF element into a 96 DPI bitmap and then saves it as PNG or JPEG, or sends it to a
 * printer. ExportElementToBitmap is the shared first step for every other method. It lays the
 * element out again at its own unscaled size, renders it, and then restores its layout transform.
 * The two printing methods differ in how they hand the bitmap to the PrintDialog. SendToPrinter
 * draws it onto a visual, while SendToPrinter2 wraps it in a flow document that the dialog
 * paginates.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LORRIRIA.Custom_Controls.Backtest
{
    public static class BitmapUtility
    {

        public static BitmapSource ExportElementToBitmap(FrameworkElement element) {
            if (element == null) { return null; }
            // The layout transform is swapped for an identity scale during rendering, so the
            // bitmap has the element's natural size rather than a zoomed one.
            Transform oldTransfrom = element.LayoutTransform;
            element.LayoutTransform = new ScaleTransform(1, 1);
            // Measuring with infinite space and arranging at the origin gives the element its full
            // desired size before rendering.
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(new Point(), element.DesiredSize));
            var hheight = element.ActualHeight + element.Margin.Top + element.Margin.Bottom;
            // At 96 DPI one device-independent unit is one pixel, and the margins are added to the
            // size; for example, ActualWidth 400 with margins 10 and 10 gives 420 pixels, and
            // fractional sizes are truncated by the int cast.
            var rtb = new RenderTargetBitmap(
                (int)(element.ActualWidth + element.Margin.Left + element.Margin.Right), (int)hheight, 
                96d, 96d, PixelFormats.Default);
            rtb.Render(element);

            // The original transform is put back and layout is run again so the on-screen element
            // returns to its previous appearance.
            element.LayoutTransform = oldTransfrom;
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(new Point(), element.DesiredSize));

            return rtb;
        }

        public static void ExportElementToPng(FrameworkElement element, string filename)
        {
            if (element == null) { return; }

            BitmapSource bitmap = ExportElementToBitmap(element);
            // FileMode.Create overwrites any existing file at that path, and a single frame is
            // written.
            using (FileStream file = new FileStream(filename, FileMode.Create))
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                encoder.Save(file);
            }
        }

        public static void ExportElementToJpg(FrameworkElement element, string filename)
        {
            if (element == null) { return; }

            BitmapSource bitmap = ExportElementToBitmap(element);
            using (FileStream file = new FileStream(filename, FileMode.Create))
            {
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                encoder.Save(file);
            }
        }



        /// <summary>
        /// The element is rendered only after the user confirms the dialog.
        /// </summary>
        public static void SendToPrinter(FrameworkElement element) {
            if (element == null) { return; }

            try
            {
                DrawingVisual drawVisual = new DrawingVisual();

                // Now, we can create system dialogue for printing.
                PrintDialog dialog = new PrintDialog();

                // If printing dialog appeared and we click OK,
                // set's returned value to true.
                Nullable<bool> dialogResult = dialog.ShowDialog();

                // The result is nullable, so a false or null result both skip printing.
                if (dialogResult == true)
                {
                    var bitm = ExportElementToBitmap(element);
                    using (DrawingContext dc = drawVisual.RenderOpen())
                    {
                        // The bitmap is drawn at the visual's origin at its own width and height.
                        dc.DrawImage(bitm, new Rect(new Size(bitm.Width, bitm.Height)));
                    }

                    dialog.PrintVisual(drawVisual, "BraraRen chart");
                }
            }
            catch (Exception)
            {
            }
        }


        public static void SendToPrinter2(FrameworkElement element)
        {
            // Unlike SendToPrinter, the bitmap is rendered before the dialog appears.
            BitmapSource bitmap = ExportElementToBitmap(element);

            PrintDialog dialog = new PrintDialog();
            Nullable<bool> dialogResult = dialog.ShowDialog();

            if (dialogResult == true)
            {
                FlowDocument doc = new FlowDocument();
                Figure figure = null;

                try
                {
                    Image image = new Image();
                    image.SetValue(Image.SourceProperty, bitmap);
                    // The image sits in a Figure anchored to the left of the content and the top
                    // of the paragraph, one content-width wide, so the document's paginator lays
                    // it out on pages.
                    figure = new Figure(new BlockUIContainer(image))
                    {
                        HorizontalAnchor = FigureHorizontalAnchor.ContentLeft,
                        VerticalAnchor = FigureVerticalAnchor.ParagraphTop,
                        Width = new FigureLength(1, FigureUnitType.Content)
                    };

                    doc.Blocks.Add(new Paragraph(figure));

                    DocumentPaginator pagi = ((IDocumentPaginatorSource)doc).DocumentPaginator;
                    dialog.PrintDocument(pagi, "BraraRen chart");
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    doc = null;
                    figure = null;
                }

            }
        }
    }
}
