/*
 * Fills a signature table in a Word document held in a memory stream, using the Open XML SDK. The
 * caller's table row that holds a marker string becomes a template: the marker is stripped, the
 * row is cloned once per group of approvers, and each clone's cells get one approver's position,
 * signature image, upper-cased name, date and comment. The clones go before the template, and the
 * template row is then removed. Signature images are added as PNG image parts of the main document
 * part and shown inline through a built drawing element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using portal.Extensions;
using portal.Models;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;

namespace portal.Helpers
{
    /// <summary>
    /// Stateless: each call works only on the stream and approver list passed in.
    /// </summary>
    public static class WordApproverSignaturesTablePriceApprovalInserter
    {
        /// <summary>
        /// Runs synchronously and returns a completed task wrapping the same stream instance, which
        /// is edited in place. A maxColsPerRow of zero or less means no cap, so the template row's
        /// cell count decides the column count.
        /// </summary>
        public static Task<MemoryStream> InsertApproverSignaturesRowsByMarkerAsync(
            MemoryStream docStream,
            string markerText,
            List<ApproverSignatureInfo> approvers,
            int maxColsPerRow = 3)
        {
            if (approvers == null || approvers.Count == 0)
            {
                // With no approvers the stream is returned untouched, including its current
                // position and the marker text.
                return Task.FromResult(docStream);
            }

            // Disposing the document at the end of the block writes the edited parts back into
            // docStream.
            using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(docStream, true))
            {
                MainDocumentPart mainPart = wordDoc.MainDocumentPart;
                Document document = mainPart.Document;

                // The marker is matched against the text of one run at a time, so a marker split
                // across several runs is not found. Only the first matching run in document order
                // is used.
                Run markerRun = document.Descendants<Run>().FirstOrDefault(r =>
                {
                    string text = string.Concat(r.Descendants<Text>().Select(t => t.Text));
                    return !string.IsNullOrEmpty(text) &&
                           text.Contains(markerText, StringComparison.Ordinal);
                });

                if (markerRun == null)
                {
                    throw new InvalidOperationException(
                        $"Không tìm thấy marker '{markerText}' trong file Word.");
                }

                // The nearest enclosing row is the template, so a marker in a nested table picks
                // the inner row.
                TableRow templateRow = markerRun.Ancestors<TableRow>().FirstOrDefault();
                if (templateRow == null)
                {
                    throw new InvalidOperationException(
                        $"Marker '{markerText}' không nằm trong TableRow. Hãy chắc chắn chữ {markerText} nằm trong một ô của bảng chữ ký.");
                }

                Table table = templateRow.Ancestors<Table>().FirstOrDefault();
                if (table == null)
                {
                    throw new InvalidOperationException(
                        $"Marker '{markerText}' không nằm trong Table.");
                }

                var templateCells = templateRow.Elements<TableCell>().ToList();
                if (!templateCells.Any())
                {
                    throw new InvalidOperationException("Template row không có TableCell nào.");
                }

                // Example: a four-cell template row with the default cap of 3 gives three
                // approvers per row. Cells beyond colsPerRow are never touched and keep the
                // template's content in every clone.
                int colsPerRow = templateCells.Count;
                if (maxColsPerRow > 0)
                {
                    colsPerRow = Math.Min(colsPerRow, maxColsPerRow);
                }

                // The marker is removed before cloning so that no generated row carries it; only
                // Text elements inside the template row are changed.
                foreach (Text textItem in templateRow.Descendants<Text>().ToList())
                {
                    if (!string.IsNullOrEmpty(textItem.Text) &&
                        textItem.Text.Contains(markerText, StringComparison.Ordinal))
                    {
                        textItem.Text = textItem.Text.Replace(markerText, string.Empty);
                    }
                }

                // Example: 7 approvers and 3 columns give ceil(7 / 3.0) = 3 rows, and the last row
                // holds one approver and two blank cells.
                int totalRows = (int)Math.Ceiling(approvers.Count / (double)colsPerRow);
                // Inserting every clone right before the template keeps the clones in creation
                // order, since each new row lands after the ones added earlier.
                var insertBeforeRow = templateRow;

                for (int r = 0; r < totalRows; r++)
                {
                    // A deep clone keeps the template's cell borders, widths and properties while
                    // the paragraphs are replaced below.
                    var newRow = (TableRow)templateRow.CloneNode(true);
                    var newCells = newRow.Elements<TableCell>().ToList();

                    for (int i = 0; i < colsPerRow; i++)
                    {
                        // Approvers fill rows left to right; with 3 columns, row 1, cell 2 takes
                        // approvers[5].
                        int approverIndex = r * colsPerRow + i;
                        TableCell cell = newCells[i];

                        // Only paragraphs are removed, so cell properties and any non-paragraph
                        // children from the template stay.
                        cell.RemoveAllChildren<Paragraph>();

                        if (approverIndex >= approvers.Count)
                        {
                            // Unused cells get an empty paragraph so that they still hold content
                            // after the paragraphs were cleared.
                            cell.AppendChild(new Paragraph(new Run(new Text(""))));
                            continue;
                        }

                        var info = approvers[approverIndex];
                        var emp = info.Employee;

                        string position = emp.CompanyInfo?.Position ?? "";
                        string fullName = emp.GetDisplayName();
                        // A missing approval date becomes an empty string, which makes the date
                        // line be left out.
                        string approvalDate = info.ApprovalDate?.ToString("dd/MM/yyyy") ?? "";
                        string approvalComment = info.Comment ?? string.Empty;

                        var paragraphs = BuildSignerParagraphs(
                            position,
                            fullName,
                            approvalDate,
                            approvalComment,
                            mainPart,
                            info.SignatureStream,
                            signWidthInches: 1.0,
                            signHeightInches: 0.35
                        );

                        foreach (var para in paragraphs)
                        {
                            cell.AppendChild(para);
                        }
                    }

                    table.InsertBefore(newRow, insertBeforeRow);
                }

                // The template is removed only after all clones have been inserted, because it
                // serves as the insertion anchor.
                templateRow.Remove();
                document.Save();
            }

            // Rewinding lets the caller read the saved document from the start.
            docStream.Position = 0;
            return Task.FromResult(docStream);
        }

        /// <summary>
        /// Builds the centered lines for one signer in a fixed order: bold position, signature
        /// image, bold upper-cased name, date, then comment. Each line is left out when its value
        /// is blank, or, for the image, when the stream is null or empty, so the list may be empty.
        /// </summary>
        private static List<Paragraph> BuildSignerParagraphs(
            string position,
            string fullName,
            string signDate,
            string comment,
            MainDocumentPart mainPart,
            MemoryStream signatureStream,
            double signWidthInches,
            double signHeightInches)
        {
            var paras = new List<Paragraph>();

            // 1. Chức vụ
            if (!string.IsNullOrWhiteSpace(position))
            {
                paras.Add(CreateCenteredParagraph(
                    new Run(
                        new RunProperties(new Bold()),
                        new Text(position) { Space = SpaceProcessingModeValues.Preserve }
                    )));
            }

            // 2. Chữ ký ảnh
            if (signatureStream != null && signatureStream.Length > 0)
            {
                // FeedData reads from the current position, so the stream is rewound in case it
                // was read before.
                signatureStream.Position = 0;

                // Every signature adds a new image part, even when two approvers share the same
                // stream.
                Drawing drawing = CreateImageDrawing(
                    mainPart,
                    signatureStream,
                    "Signature",
                    widthInInches: signWidthInches,
                    heightInInches: signHeightInches
                );

                paras.Add(CreateCenteredParagraph(
                    new Run(drawing)
                ));
            }

            // 3. Họ tên (in hoa)
            if (!string.IsNullOrWhiteSpace(fullName))
            {
                paras.Add(CreateCenteredParagraph(
                    new Run(
                        new RunProperties(new Bold()),
                        new Text(fullName.ToUpperInvariant()) { Space = SpaceProcessingModeValues.Preserve }
                    )));
            }

            // 4. Ngày ký
            if (!string.IsNullOrWhiteSpace(signDate))
            {
                paras.Add(CreateCenteredParagraph(
                    new Run(new Text(signDate))
                ));
            }

            // The approval comment gets no bold and no label, unlike the position and name lines.
            if (!string.IsNullOrWhiteSpace(comment))
            {
                paras.Add(CreateCenteredParagraph(
                    new Run(new Text(comment))
                ));
            }

            return paras;
        }

        /// <summary>
        /// Wraps the given runs in a single paragraph whose properties set center justification,
        /// with the runs in argument order.
        /// </summary>
        private static Paragraph CreateCenteredParagraph(params Run[] runs)
        {
            Paragraph p = new Paragraph(
                new ParagraphProperties(
                    new Justification { Val = JustificationValues.Center }
                )
            );

            foreach (var r in runs)
            {
                p.Append(r);
            }

            return p;
        }

        private static Drawing CreateImageDrawing(
            MainDocumentPart mainPart,
            Stream imageStream,
            string imageName,
            double widthInInches,
            double heightInInches)
        {
            // The part is declared as PNG whatever the stream holds; its relationship id is what
            // the Blip below points to.
            ImagePart imagePart = mainPart.AddImagePart(ImagePartType.Png);
            imagePart.FeedData(imageStream);
            string relationshipId = mainPart.GetIdOfPart(imagePart);

            // Sizes are in English Metric Units, 914400 per inch: the 1.0 by 0.35 inch signature
            // gives cx = 914400 and cy = 320040. The same values set both the inline extent and
            // the picture's transform, so the image is stretched to this box.
            long cx = (long)(widthInInches * 914400);   // EMU
            long cy = (long)(heightInInches * 914400);  // EMU

            return new Drawing(
                new DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline(
                    new DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent
                    {
                        Cx = cx,
                        Cy = cy
                    },
                    new DocumentFormat.OpenXml.Drawing.Wordprocessing.EffectExtent
                    {
                        LeftEdge = 0L,
                        TopEdge = 0L,
                        RightEdge = 0L,
                        BottomEdge = 0L
                    },
                    new DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties
                    {
                        // Above every id in the document, and one more per image part added.
                        Id = (uint)mainPart.ImageParts.Count() + mainPart.Document.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>().Select(d => d.Id?.Value ?? 0U).DefaultIfEmpty(0U).Max(),
                        Name = imageName
                    },
                    new DocumentFormat.OpenXml.Drawing.Wordprocessing.NonVisualGraphicFrameDrawingProperties(
                        new DocumentFormat.OpenXml.Drawing.GraphicFrameLocks
                        {
                            NoChangeAspect = true
                        }),
                    new DocumentFormat.OpenXml.Drawing.Graphic(
                        new DocumentFormat.OpenXml.Drawing.GraphicData(
                            new DocumentFormat.OpenXml.Drawing.Pictures.Picture(
                                new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties(
                                    new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties
                                    {
                                        Id = 0U,
                                        Name = imageName
                                    },
                                    new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties()
                                ),
                                new DocumentFormat.OpenXml.Drawing.Pictures.BlipFill(
                                    new DocumentFormat.OpenXml.Drawing.Blip
                                    {
                                        Embed = relationshipId,
                                        CompressionState = DocumentFormat.OpenXml.Drawing.BlipCompressionValues.Print
                                    },
                                    new DocumentFormat.OpenXml.Drawing.Stretch(
                                        new DocumentFormat.OpenXml.Drawing.FillRectangle()
                                    )
                                ),
                                new DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties(
                                    new DocumentFormat.OpenXml.Drawing.Transform2D(
                                        new DocumentFormat.OpenXml.Drawing.Offset { X = 0L, Y = 0L },
                                        new DocumentFormat.OpenXml.Drawing.Extents { Cx = cx, Cy = cy }
                                    ),
                                    new DocumentFormat.OpenXml.Drawing.PresetGeometry(
                                        new DocumentFormat.OpenXml.Drawing.AdjustValueList()
                                    )
                                    { Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle }
                                )
                            )
                        )
                        {
                            // Tags the graphic data with the DrawingML picture namespace, which
                            // tells Word that the content is a picture element.
                            Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture"
                        }
                    )
                )
                {
                    // Zero distances leave no extra spacing between the inline image and the text
                    // around it.
                    DistanceFromTop = 0U,
                    DistanceFromBottom = 0U,
                    DistanceFromLeft = 0U,
                    DistanceFromRight = 0U
                }
            );
        }
    }
}
