using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using portal.Extensions;
using portal.Models;
using A = DocumentFormat.OpenXml.Drawing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace portal.Helpers
{
    /// <summary>
    /// Static helper that fills an approver signature table in a Word document held in a
    /// MemoryStream, working on it in place.
    /// </summary>
    public static class WordApproverSignaturesTableInserter
    {
        /// <summary>
        /// Chèn danh sách chữ ký duyệt trên (nối đuôi) vào một row được đánh dấu bởi markerText trong bảng Word.
        /// 
        /// LUỒNG:
        /// 1) Tìm marker => lấy TableRow chứa marker => xác định Table.
        /// 2) Xóa nội dung chữ marker khỏi row đó (không xóa row template).
        /// 3) Tính số row cần chèn theo capacity/hàng = maxColsPerRow.
        /// 4) Nhân bản row template (CloneNode) => ghi nội dung chữ ký => InsertBefore vào bảng.
        /// 5) Giữ nguyên row template nhưng không chèn (để giống hành vi cũ “xóa row marker”), 
        ///    vì TableRow gốc sẽ bị Remove() ở cuối.
        /// </summary>
        public static Task<MemoryStream> InsertApproverSignaturesRowsByMarkerAsync(
            MemoryStream docStream,
            string markerText,
            List<ApproverSignatureInfo> approvers,
            int maxColsPerRow = 3)
        {
            if (approvers == null || approvers.Count == 0)
            {
                // With nothing to insert, the same stream is returned untouched, including its
                // position.
                return Task.FromResult(docStream);
            }

            // Disposing the document writes the changed parts back into docStream, so the rewind
            // and return must come after this block ends.
            using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(docStream, true))
            {
                MainDocumentPart mainPart = wordDoc.MainDocumentPart!;
                Document doc = mainPart.Document!;

                // Only text inside a single Run is matched, so a marker that Word has split across
                // several runs is not found and the method throws. Only the first matching run is
                // used.
                var markerRun = doc.Descendants<Run>().FirstOrDefault(r =>
                {
                    string txt = string.Concat(r.Descendants<Text>().Select(t => t.Text));
                    return !string.IsNullOrEmpty(txt) && txt.Contains(markerText, StringComparison.Ordinal);
                });

                if (markerRun == null)
                {
                    throw new InvalidOperationException($"Không tìm thấy marker '{markerText}' trong file Word.");
                }

                TableRow? markerRow = markerRun.Ancestors<TableRow>().FirstOrDefault();
                if (markerRow == null)
                {
                    throw new InvalidOperationException($"Marker '{markerText}' không nằm trong TableRow. Hãy chắc chắn chữ {markerText} nằm trong một ô của bảng chữ ký.");
                }

                Table? table = markerRow.Ancestors<Table>().FirstOrDefault();
                if (table == null)
                {
                    throw new InvalidOperationException($"Marker '{markerText}' không nằm trong Table.");
                }

                var templateCells = markerRow.Elements<TableCell>().ToList();
                if (!templateCells.Any())
                {
                    throw new InvalidOperationException("Template row không có TableCell nào.");
                }

                // The template's cell count is capped by maxColsPerRow. A value of zero or less
                // means no cap. With 5 template cells and a cap of 3, only the first 3 cells of
                // each new row are filled.
                int cols = templateCells.Count;

                // Giới hạn số cột/hàng để tránh “bung rộng”
                if (maxColsPerRow > 0)
                {
                    cols = Math.Min(cols, maxColsPerRow);
                }

                // Xóa chữ marker khỏi row template (sẽ ở lại nếu remove row marker theo logic cũ)
                var markerTextsInRow = markerRow.Descendants<Text>().ToList();
                foreach (var t in markerTextsInRow)
                {
                    if (!string.IsNullOrEmpty(t.Text) && t.Text.Contains(markerText, StringComparison.Ordinal))
                    {
                        // Every occurrence in each Text of the row is removed before cloning.
                        // Cells past the first cols are copied into the new rows without being
                        // rewritten, so they must not carry the marker.
                        t.Text = t.Text.Replace(markerText, string.Empty);
                    }
                }

                // Số row cần chèn theo capacity/hàng
                int totalRows = (int)Math.Ceiling(approvers.Count / (double)cols);

                // The anchor never moves. Each new row goes just before the marker row, which is
                // after the rows already added, so approvers keep their list order.
                TableRow insertBeforeAnchorRow = markerRow;

                for (int r = 0; r < totalRows; r++)
                {
                    // Nhân bản row template để giữ style/viền
                    TableRow newRow = (TableRow)markerRow.CloneNode(true);

                    // Lấy lại cells của row vừa nhân bản
                    var cloneCells = newRow.Elements<TableCell>().ToList();

                    for (int c = 0; c < cols; c++)
                    {
                        // Fills row by row, left to right. With cols = 3, row 1, column 2 gets
                        // approver 5.
                        int approverIndex = r * cols + c;
                        // This index is always in range because cols never exceeds the template's
                        // cell count.
                        TableCell cell = cloneCells[c];

                        // Reset nội dung chữ ký trong cell (giữ viền/shading)
                        cell.RemoveAllChildren<Paragraph>();

                        if (approverIndex >= approvers.Count)
                        {
                            // Ô trống cuối row
                            cell.AppendChild(new Paragraph(new Run(new Text(""))));
                            continue;
                        }

                        var info = approvers[approverIndex];
                        var employee = info.Employee;

                        string jobTitle = employee.CompanyInfo?.Position ?? "";
                        string fullName = employee.GetDisplayName();

                        string signDate = info.ApprovalDate?.ToString("dd/MM/yyyy") ?? "";
                        string comment = info.Comment ?? string.Empty;

                        var paragraphs = BuildSignerParagraphs(
                            position: jobTitle,
                            fullName: fullName,
                            signDate: signDate,
                            comment: comment,
                            mainPart: mainPart,
                            signatureStream: info.SignatureStream,
                            signWidthInches: 1.0,
                            signHeightInches: 0.35
                        );

                        foreach (var para in paragraphs)
                        {
                            cell.AppendChild(para);
                        }
                    }

                    // Không set fixed height để Word tự dãn theo ảnh + số dòng
                    table.InsertBefore(newRow, insertBeforeAnchorRow);
                }

                // Xóa row marker gốc => xóa hẳn chữ marker trong file output
                markerRow.Remove();

                doc.Save();
            }

            // The package writes leave the position at the end, so it is rewound here for the
            // caller to read from the start.
            docStream.Position = 0;
            return Task.FromResult(docStream);
        }

        /// <summary>
        /// Chữ ký:
        /// - Căn giữa
        /// - Không set fixed height => Word tự dãn
        ///
        /// LƯU Ý: KHÔNG try-catch cho từng dòng để giữ nguyên “logic cũ”.
        /// </summary>
        private static List<Paragraph> BuildSignerParagraphs(
            string position,
            string fullName,
            string signDate,
            string comment,
            MainDocumentPart mainPart,
            MemoryStream? signatureStream,
            double signWidthInches,
            double signHeightInches)
        {
            // Empty or whitespace-only fields are skipped, so a signer can end up with fewer
            // lines, or none at all.
            var result = new List<Paragraph>();

            // Jobtitle (đậm)
            if (!string.IsNullOrWhiteSpace(position))
            {
                // Preserve keeps leading and trailing spaces, which Word would otherwise drop.
                result.Add(CreateCenteredParagraph(
                    new Run(new RunProperties(new Bold()), new Text(position) { Space = SpaceProcessingModeValues.Preserve })
                ));
            }

            // Chữ ký (ảnh) - KHÔNG đổi màu
            if (signatureStream != null && signatureStream.Length > 0)
            {
                // FeedData reads from the current position, so a stream that was already read
                // would otherwise embed an empty image.
                signatureStream.Position = 0;
                var drawing = CreateImageDrawing(mainPart, signatureStream, "Signature", signWidthInches, signHeightInches);
                result.Add(CreateCenteredParagraph(new Run(drawing)));
            }

            // Fullname (đậm, in hoa)
            if (!string.IsNullOrWhiteSpace(fullName))
            {
                result.Add(CreateCenteredParagraph(
                    new Run(new RunProperties(new Bold()), new Text(fullName.ToUpperInvariant()) { Space = SpaceProcessingModeValues.Preserve })
                ));
            }

            // Ngày (thường)
            if (!string.IsNullOrWhiteSpace(signDate))
            {
                result.Add(CreateCenteredParagraph(new Run(new Text(signDate))));
            }

            // Comment (thường)
            if (!string.IsNullOrWhiteSpace(comment))
            {
                result.Add(CreateCenteredParagraph(new Run(new Text(comment))));
            }

            return result;
        }

        // Helper tạo đoạn văn căn giữa
        private static Paragraph CreateCenteredParagraph(params Run[] runs)
        {
            var p = new Paragraph(
                new ParagraphProperties(
                    new Justification { Val = JustificationValues.Center }
                )
            );

            foreach (var run in runs)
            {
                p.Append(run);
            }

            return p;
        }


        // Helper tạo ảnh drawing (MÀU GIỮ NGUYÊN)
        private static Drawing CreateImageDrawing(
            MainDocumentPart mainPart,
            Stream imageStream,
            string imageName,
            double widthInInches,
            double heightInInches)
        {
            // Adds a new image part on every call, even for repeated signatures. The part is
            // declared PNG whatever the bytes are.
            var imagePart = mainPart.AddImagePart(ImagePartType.Png);
            imagePart.FeedData(imageStream);
            string relId = mainPart.GetIdOfPart(imagePart);

            // Drawing sizes are in EMU. A width of 1.0 inch gives 914400, and a height of 0.35
            // inch gives 320040. The cast truncates any fraction.
            const long EMU_PER_INCH = 914400L;
            long cx = (long)(widthInInches * EMU_PER_INCH);
            long cy = (long)(heightInInches * EMU_PER_INCH);

            return new Drawing(
                new DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline(
                    new DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent { Cx = cx, Cy = cy },
                    new DocumentFormat.OpenXml.Drawing.Wordprocessing.EffectExtent
                    {
                        LeftEdge = 0L,
                        TopEdge = 0L,
                        RightEdge = 0L,
                        BottomEdge = 0L
                    },
                    // Each drawing takes an id above every one in the document and one more per image part added.
                    new DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties { Id = (uint)mainPart.ImageParts.Count() + mainPart.Document.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>().Select(d => d.Id?.Value ?? 0U).DefaultIfEmpty(0U).Max(), Name = imageName },
                    new DocumentFormat.OpenXml.Drawing.Wordprocessing.NonVisualGraphicFrameDrawingProperties(
                        new A.GraphicFrameLocks { NoChangeAspect = true }
                    ),
                    new A.Graphic(
                        new A.GraphicData(
                            new PIC.Picture(
                                new PIC.NonVisualPictureProperties(
                                    new PIC.NonVisualDrawingProperties { Id = 0U, Name = imageName },
                                    new PIC.NonVisualPictureDrawingProperties()
                                ),
                                new PIC.BlipFill(
                                    new A.Blip { Embed = relId, CompressionState = A.BlipCompressionValues.Print },
                                    new A.Stretch(new A.FillRectangle())
                                ),
                                new PIC.ShapeProperties(
                                    new A.Transform2D(
                                        new A.Offset { X = 0L, Y = 0L },
                                        new A.Extents { Cx = cx, Cy = cy }
                                    ),
                                    new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle }
                                )
                            )
                        )
                        { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }
                    )
                )
                {
                    DistanceFromTop = 0U,
                    DistanceFromBottom = 0U,
                    DistanceFromLeft = 0U,
                    DistanceFromRight = 0U
                }
            );
        }
    }
}
