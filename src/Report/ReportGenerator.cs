/*
 * Builds a paged WPF FlowDocument report from a ReportViewModel. It starts with a centred title
 * and a rule beneath it. A "Sync Duplicates" section and an "Other Duplicates" section follow,
 * each able to hold tables for people, facts and citations. Each section and each table appears
 * only when its matching flag is set. Every table comes from CreateFlowDocTable, which lists Info
 * rows as original name, duplicate name and a tick for rows marked for removal.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FTM.UI.ExDuplicates.Report
{
    class ReportGenerator
    {
        public FlowDocument CreateFlowDocument(Size pageSize, Thickness pagePadding, ReportViewModel reportVm)
        {
            // This is the printable width. For example, a page 816 wide with 48 padding on each
            // side gives 720, so the title rule spans the text area exactly.
            double lineWidth = pageSize.Width - pagePadding.Left - pagePadding.Right;
            FlowDocument flowDoc = new FlowDocument();

            flowDoc.PageWidth = pageSize.Width;
            flowDoc.PageHeight = pageSize.Height;
            flowDoc.PagePadding = pagePadding;
            // An infinite column width keeps the document to one column. Without it, a wide page
            // could be split into several columns.
            flowDoc.ColumnWidth = double.PositiveInfinity;

            Paragraph paragraph = new Paragraph();
            paragraph.TextAlignment = TextAlignment.Center;
            paragraph.Inlines.Add(new Run("Exact Duplicates Report") { FontSize = 22 });
            paragraph.Inlines.Add(new LineBreak()); // set line break between title and line

            // add line under title
            InlineUIContainer inlineLine = new InlineUIContainer(new Line { StrokeThickness = 4, Stroke = Brushes.Black, X1 = 0, X2 = lineWidth });
            paragraph.Inlines.Add(inlineLine);

            flowDoc.Blocks.Add(paragraph);


            // add sync duplicates data
            if (reportVm.IsCheckedSyncDuplicatesExist)
            {
                paragraph = new Paragraph();
                paragraph.Inlines.Add(new Run("Sync Duplicates") { FontWeight = FontWeights.Bold });
                flowDoc.Blocks.Add(paragraph);

                // add sync dupliate person data
                if (reportVm.IsCheckedSyncPersonExist)
                {
                    var persons = CreateFlowDocTable(reportVm.SyncPeople, "Person");
                    flowDoc.Blocks.Add(persons);
                }

                // add sync dupliate facts data
                if (reportVm.IsCheckedSyncFactsExist)
                {
                    var facts = CreateFlowDocTable(reportVm.SyncFacts, "Fact");
                    flowDoc.Blocks.Add(facts);
                }

                // add sync dupliate citation data
                if (reportVm.IsCheckedSyncCitationsExist)
                {
                    var citations = CreateFlowDocTable(reportVm.SyncCitations, "Citation");
                    flowDoc.Blocks.Add(citations);
                }
            }

            // add other duplicate data
            if (reportVm.IsCheckedOtherDuplicatesExist)
            {
                paragraph = new Paragraph();
                paragraph.Inlines.Add(new Run("Other Duplicates") { FontWeight = FontWeights.Bold });
                flowDoc.Blocks.Add(paragraph);

                // add other dupliate person data
                if (reportVm.IsCheckedOtherPersonExist)
                {
                    var persons = CreateFlowDocTable(reportVm.OtherPeople, "Person");
                    flowDoc.Blocks.Add(persons);
                }

                // add other dupliate facts data
                if (reportVm.IsCheckedOtherFactsExist)
                {
                    var facts = CreateFlowDocTable(reportVm.OtherFacts, "Fact");
                    flowDoc.Blocks.Add(facts);
                }

                // add other dupliate citation data
                if (reportVm.IsCheckedOtherCitationsExist)
                {
                    var citations = CreateFlowDocTable(reportVm.OtherCitations, "Citation");
                    flowDoc.Blocks.Add(citations);
                }
            }

            return flowDoc;
        }


        // Create and fill a table.
        private Table CreateFlowDocTable(IList<Info> tableData, string firstColumnTitle)
        {
            // Create the table.
            Table table = new Table();
            table.CellSpacing = 0;

            // Explicitly create columns and add them to the Table.
            TableColumn column;
            column = new TableColumn();
            // Star widths share the space in proportion. On a 720-wide area they give about 310,
            // 310 and 101 for the original, duplicate and remove columns.
            column.Width = new GridLength(0.43, GridUnitType.Star);
            table.Columns.Add(column);

            column = new TableColumn();
            column.Width = new GridLength(0.43, GridUnitType.Star);
            table.Columns.Add(column);

            column = new TableColumn();
            column.Width = new GridLength(0.14, GridUnitType.Star);
            table.Columns.Add(column);

            // Create and add an empty TableRowGroup.
            TableRowGroup tableRowGroup = new TableRowGroup();
            TableRow trTitles = new TableRow();

            // add table titles
            trTitles.Cells.Add(new TableCell(new Paragraph(new Run(firstColumnTitle) { FontWeight = FontWeights.Bold })) { BorderBrush = Brushes.Black, BorderThickness = new Thickness(0, 0, 0, 2) });
            trTitles.Cells.Add(new TableCell(new Paragraph(new Run("Duplicate") { FontWeight = FontWeights.Bold })) { BorderBrush = Brushes.Black, BorderThickness = new Thickness(0, 0, 0, 2) });
            trTitles.Cells.Add(new TableCell(new Paragraph(new Run("Remove") { FontWeight = FontWeights.Bold }) { TextAlignment = TextAlignment.Center }) { BorderBrush = Brushes.Black, BorderThickness = new Thickness(0, 0, 0, 2) });

            // add table titles to the row group
            tableRowGroup.Rows.Add(trTitles);

            string originName;
            string dplName;
            bool isChecked;

            for (int i = 0; i < tableData.Count; i++)
            {
                originName = tableData[i].OriginName;
                dplName = tableData[i].DuplicateName;
                isChecked = tableData[i].IsChecked;

                // Create and add the row of cells to the RowGroup.
                TableRow tableRow = new TableRow();

                // The right padding keeps long names from running into the next column's text.
                tableRow.Cells.Add(new TableCell(new Paragraph(new Run(originName))) { BorderBrush = Brushes.Linen, BorderThickness = new Thickness(0, 0, 0, 1), Padding = new Thickness(0, 0, 7, 0) });
                tableRow.Cells.Add(new TableCell(new Paragraph(new Run(dplName))) { BorderBrush = Brushes.Linen, BorderThickness = new Thickness(0, 0, 0, 1), Padding = new Thickness(0, 0, 3, 0) });
                // Rows marked for removal show a tick, and unmarked rows show an empty cell, so
                // every row keeps three cells.
                tableRow.Cells.Add(new TableCell(new Paragraph(new Run(isChecked ? "✓" : "")) { TextAlignment = TextAlignment.Center }) { BorderBrush = Brushes.Linen, BorderThickness = new Thickness(0, 0, 0, 1) });
                tableRowGroup.Rows.Add(tableRow);
            }

            // add table body
            table.RowGroups.Add(tableRowGroup);

            return table;
        }
    }
}
