/*
 * Fills a signature table in a Word document held in a MemoryStream, for a list of approvers. The
 * document is opened in place and the first run whose text contains the marker is found. The table
 * row holding that run is used as a template: it is cloned once per group of signers, and each
 * clone's cells are rebuilt from paragraphs made by BuildSignerParagraphs. CreateImageDrawing
 * embeds each signature as an inline PNG part, and the template row is deleted at the end. The
 * same stream is handed back, rewound, as an already completed task.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using portal.Extensions;
using A = DocumentFormat.OpenXml.Drawing;        // DML (a:...)
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing; // DrawingWordprocessing (wp:...)
using PIC = DocumentFormat.OpenXml.Drawing.Pictures; // pic:...

namespace portal.Helpers
{
    public static class WordApproverSignaturesTableContractApprovalInserter
    {
        /// <summary>
        /// Runs synchronously despite the Task return. With no approvers the stream comes back
        /// untouched and its position is not reset. It throws InvalidOperationException when the
        /// marker is absent, lies outside a table row or table, or the row has no cells.
        /// </summary>
        public static Task<MemoryStream> InsertApproverSignaturesRowsByMarkerAsync(
            MemoryStream docStream,
            string markerText,
            List<ApproverSignatureInfo> approvers,
            int maxColsPerRow = 3)
        {
            if (approvers == null || approvers.Count == 0)
                return Task.FromResult(docStream);

            // Disposing the package at the end of this block writes the edited parts back into
            // docStream, so the position reset below must come after it.
            using (var doc = WordprocessingDocument.Open(docStream, true))
            {
                var mainPart = doc.MainDocumentPart!;
                var document = mainPart.Document!;

                // Run chứa text chính xác markerText
                var markerRun = document.Descendants<Run>().FirstOrDefault(r =>
                {
                    // Only text within one run is joined, so a marker that Word split across
                    // several runs will not match and leads to the exception below.
                    var text = string.Concat(r.Descendants<Text>().Select(t => t.Text));
                    return !string.IsNullOrEmpty(text) && text.Contains(markerText, StringComparison.Ordinal);
                });

                if (markerRun == null)
                    throw new InvalidOperationException($"Không tìm thấy marker '{markerText}' trong file Word.");

                // TableRow chứa marker
                var templateRow = markerRun.Ancestors<TableRow>().FirstOrDefault();
                if (templateRow == null)
                    throw new InvalidOperationException($"Marker '{markerText}' không nằm trong TableRow. Hãy chắc chắn chữ {markerText} nằm trong một ô của bảng chữ ký.");

                // Table chứa row
                var table = templateRow.Ancestors<Table>().FirstOrDefault();
                if (table == null)
                    throw new InvalidOperationException($"Marker '{markerText}' không nằm trong Table.");

                // Lấy danh sách cell trong row hiện tại (ô đầu tiên là "Đại diện Bên B:")
                var templateCells = templateRow.Elements<TableCell>().ToList();
                if (!templateCells.Any())
                    throw new InvalidOperationException("Template row không có TableCell nào.");

                // The template's cell count is the upper bound on columns, because each clone has
                // only as many cells as the template row.
                int cellsAvailablePerRow = templateCells.Count;

                // Số ô cho signer tối đa 1 dòng (3 ô)
                int cellsPerRow = cellsAvailablePerRow;
                // A zero or negative maxColsPerRow means no cap. For example, with a four-cell
                // template and the default of 3, cellsPerRow is 3.
                if (maxColsPerRow > 0)
                    cellsPerRow = Math.Min(cellsPerRow, maxColsPerRow);

                // Remove marker ONLY (giữ "Đại diện Bên B:")
                foreach (var t in templateRow.Descendants<Text>().ToList())
                {
                    if (!string.IsNullOrEmpty(t.Text) && t.Text.Contains(markerText, StringComparison.Ordinal))
                        t.Text = t.Text.Replace(markerText, string.Empty);
                }

                // Số row cần insert
                var rowsNeeded = (int)Math.Ceiling(approvers.Count / (double)cellsPerRow);

                // Chúng ta sẽ chèn các row ngay trước row hiện tại
                var insertBeforeRow = templateRow;

                // Every clone is inserted before the template row, so each one lands after the
                // previously inserted clone and the signers stay in list order.
                for (int r = 0; r < rowsNeeded; r++)
                {
                    var newRow = (TableRow)templateRow.CloneNode(true);
                    var newCells = newRow.Elements<TableCell>().ToList();

                    for (int c = 0; c < cellsPerRow; c++)
                    {
                        // Signers fill left to right, row by row. For example, r = 2 and c = 0
                        // gives index 6, the seventh approver, and c = 1 and c = 2 then exceed the
                        // count and become blank cells.
                        var signerIndex = r * cellsPerRow + c;
                        var cell = newCells[c];

                        // Reset toàn bộ paragraph trong cell mới (ô clone) để tránh dính chữ/marker
                        cell.RemoveAllChildren<Paragraph>();

                        // Nếu vượt số signer -> ô trống
                        if (signerIndex >= approvers.Count)
                        {
                            // A table cell needs at least one paragraph to stay valid after all of
                            // its paragraphs were removed.
                            cell.AppendChild(new Paragraph(new Run(new Text(""))));
                            continue;
                        }

                        var signer = approvers[signerIndex];

                        var position = signer.Employee.CompanyInfo?.Position ?? "";
                        var fullName = signer.Employee.GetDisplayName();
                        // In the format string, "/" is replaced by the current culture's date
                        // separator.
                        var signDate = signer.ApprovalDate?.ToString("dd/MM/yyyy") ?? "";
                        var comment = signer.Comment ?? string.Empty;

                        // KÝ SỐ SIGNER
                        var paragraphs = BuildSignerParagraphs(
                            position: position,
                            fullName: fullName,
                            signDate: signDate,
                            comment: comment,
                            mainPart: mainPart,
                            signatureStream: signer.SignatureStream,
                            signWidthInches: 1.0,
                            signHeightInches: 0.35
                        );

                        foreach (var p in paragraphs)
                            cell.AppendChild(p);
                    }

                    // chèn row mới trước template row
                    table.InsertBefore(newRow, insertBeforeRow);
                }

                // Xoá dòng template gốc
                templateRow.Remove();

                // Saves the main part's XML before the package is disposed.
                mainPart.Document!.Save();
            }

            // Rewinds the stream so the caller can read the whole document from the start.
            docStream.Position = 0;
            return Task.FromResult(docStream);
        }

        // ==============================
        // Build paragraphs cho 1 signer
        // ==============================
        private static List<Paragraph> BuildSignerParagraphs(
            string position,
            string fullName,
            string signDate,
            string comment,
            MainDocumentPart mainPart,
            MemoryStream? signatureStream,
            double signWidthInches = 1.0,
            double signHeightInches = 0.35)
        {
            // Builds the stack shown in one cell: bold position, signature image, bold upper-case
            // name, date, then comment. Each is centred, and any blank value or missing image is
            // left out without leaving a gap.
            var result = new List<Paragraph>();

            if (!string.IsNullOrWhiteSpace(position))
            {
                // Preserve keeps leading and trailing spaces of the text when Word renders it.
                result.Add(CreateCenteredParagraph(
                    new Run(new RunProperties(new Bold()), new Text(position) { Space = SpaceProcessingModeValues.Preserve })
                ));
            }

            if (signatureStream != null && signatureStream.Length > 0)
            {
                // Rewinds the stream because FeedData reads from the current position, and the
                // stream may have been read before.
                signatureStream.Position = 0;
                var drawing = CreateImageDrawing(mainPart, signatureStream, "Signature", signWidthInches, signHeightInches);
                result.Add(CreateCenteredParagraph(new Run(drawing)));
            }

            if (!string.IsNullOrWhiteSpace(fullName))
            {
                result.Add(CreateCenteredParagraph(
                    new Run(new RunProperties(new Bold()), new Text(fullName.ToUpperInvariant()) { Space = SpaceProcessingModeValues.Preserve })
                ));
            }

            if (!string.IsNullOrWhiteSpace(signDate))
            {
                result.Add(CreateCenteredParagraph(new Run(new Text(signDate))));
            }

            if (!string.IsNullOrWhiteSpace(comment))
            {
                result.Add(CreateCenteredParagraph(new Run(new Text(comment))));
            }

            return result;
        }

        // =========================
        // Paragraph + Image helpers
        // =========================
        private static Paragraph CreateCenteredParagraph(params Run[] runs)
        {
            // Each run is appended after the ParagraphProperties element, which must stay the
            // paragraph's first child.
            var p = new Paragraph(new ParagraphProperties(new Justification { Val = JustificationValues.Center }));
            foreach (var r in runs)
                p.Append(r);
            return p;
        }

        private static Drawing CreateImageDrawing(
    MainDocumentPart mainPart,
    Stream imageStream,
    string imageName,
    double widthInInches,
    double heightInInches)
        {
            // A new PNG part is added for each call, even when the same signature was embedded
            // before. The part is declared as PNG whatever the bytes are.
            var imagePart = mainPart.AddImagePart(ImagePartType.Png);
            imagePart.FeedData(imageStream);

            // This relationship id is what the blip's Embed below points to. It links the drawing
            // to the image data.
            string relationshipId = mainPart.GetIdOfPart(imagePart);

            // 914400 EMUs make one inch, so the defaults of 1.0 by 0.35 inches give 914400 by
            // 320040 EMUs. Both extents below use these values, and Stretch fills that box, so the
            // image is scaled to it whatever its own proportions are.
            long emuWidth = (long)(widthInInches * 914400);
            long emuHeight = (long)(heightInInches * 914400);

            return new Drawing(
                new DW.Inline(
                    new DW.Extent { Cx = emuWidth, Cy = emuHeight },
                    new DW.EffectExtent
                    {
                        LeftEdge = 0L,
                        TopEdge = 0L,
                        RightEdge = 0L,
                        BottomEdge = 0L
                    },
                    new DW.DocProperties
                    {
                        // Above every id in the document, and one more per image part added.
                        Id = (uint)mainPart.ImageParts.Count() + mainPart.Document.Descendants<DW.DocProperties>().Select(d => d.Id?.Value ?? 0U).DefaultIfEmpty(0U).Max(),
                        Name = imageName
                    },
                    new DW.NonVisualGraphicFrameDrawingProperties(
                        new A.GraphicFrameLocks { NoChangeAspect = true }
                    ),
                    new A.Graphic(
                        new A.GraphicData(
                            new PIC.Picture(
                                new PIC.NonVisualPictureProperties(
                                    new PIC.NonVisualDrawingProperties
                                    {
                                        Id = 0U,
                                        Name = imageName
                                    },
                                    new PIC.NonVisualPictureDrawingProperties()
                                ),
                                new PIC.BlipFill(
                                    new A.Blip
                                    {
                                        Embed = relationshipId, 
                                        CompressionState = A.BlipCompressionValues.Print
                                    },
                                    new A.Stretch(new A.FillRectangle())
                                ),
                                new PIC.ShapeProperties(
                                    new A.Transform2D(
                                        new A.Offset { X = 0L, Y = 0L },
                                        new A.Extents { Cx = emuWidth, Cy = emuHeight }
                                    ),
                                    new A.PresetGeometry(
                                        new A.AdjustValueList()
                                    )
                                    { Preset = A.ShapeTypeValues.Rectangle }
                                )
                            )
                        )
                        { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }
                    )
                )
                {
                    // Zero distances add no extra space around the inline picture inside its line.
                    DistanceFromTop = 0U,
                    DistanceFromBottom = 0U,
                    DistanceFromLeft = 0U,
                    DistanceFromRight = 0U
                }
            );
        }
    }
}
