/*
 * Prepares a report of duplicate entities in six groups, sync and other, each split into people,
 * facts and citations. The constructor flattens every group into a list of rows that the bindable
 * properties expose, together with flags telling whether each list has rows. ReportGenerator
 * builds the report document from this view model, and Document caches it on first access.
 * SaveToPdfCmd writes a new copy of the document to a temporary XPS file, converts it to the PDF
 * path the user picks, opens that file and deletes the temporary one.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Documents;

using FTM.Shared;
using FTM.Shared.ViewModels;
using FTM.UI.ExDuplicates.Collections;

namespace FTM.UI.ExDuplicates.Report
{
    public class ReportViewModel : ViewModelBase
    {
        /// <summary>
        /// The page size and padding go to the report generator, and the size also goes to the
        /// paginator when saving, so the displayed document and the PDF share one layout.
        /// </summary>
        private Size _pageSize = new Size(816, 1057);
        private Thickness _pagePadding = new Thickness(72);

        /// <summary>
        /// Each source collection is paired with a flattened row list. Only FlatLists fills these
        /// lists, and only the constructors call it, so later changes to the source collections do
        /// not show in the report.
        /// </summary>
        private IEnumerable<DuplicatesEntityViewModel> _syncPeople;
        private List<Info> _syncPeopleFlat;

        private IEnumerable<DuplicatesEntityViewModel> _syncFacts;
        private List<Info> _syncFactsFlat;

        private IList<DuplicatesEntityViewModel> _syncCitations;
        private List<Info> _syncCitationsFlat;

        private IList<DuplicatesEntityViewModel> _otherPeople;
        private List<Info> _otherPeopleFlat;

        private IList<DuplicatesEntityViewModel> _otherFacts;
        private List<Info> _otherFactsFlat;

        private IList<DuplicatesEntityViewModel> _otherCitations;
        private List<Info> _otherCitationsFlat;

        private FlowDocument _flowDocument;

        private RelayCommand _saveToPdfCommand;

        public ReportViewModel(
            IEnumerable<DuplicatesEntityViewModel> syncPeople,
            IEnumerable<DuplicatesEntityViewModel> syncFacts,
            IList<DuplicatesEntityViewModel> syncCitations,
            IList<DuplicatesEntityViewModel> otherPeople,
            IList<DuplicatesEntityViewModel> otherFacts,
            IList<DuplicatesEntityViewModel> otherCitations)
        {
            _syncPeople = syncPeople;
            _syncFacts = syncFacts;
            _syncCitations = syncCitations;

            _otherPeople = otherPeople;
            _otherFacts = otherFacts;
            _otherCitations = otherCitations;

            _saveToPdfCommand = new RelayCommand(SaveToPdf);
            // This must run in the constructor because every Exist flag and row list property
            // reads the flat lists and would throw if they were still null.
            FlatLists();
        }

        /// <summary>
        /// Sample data only: three people and no facts in each group, plus twenty citations with
        /// ids 1000, 2000 up to 20000 and duplicate ids offset by 11 to 13. No save command is
        /// created, so SaveToPdfCmd returns null here.
        /// </summary>
        internal ReportViewModel() // for Xaml Designer
        {
            _syncPeople = new List<DuplicatesEntityViewModel>
            {
                new DuplicatesEntityViewModel(1, new List<int>{11, 12, 13, 14}, id => $"Person - {id}"),
                new DuplicatesEntityViewModel(2, new List<int>{21, 22, 23}, id => $"Person - {id}"),
                new DuplicatesEntityViewModel(3, new List<int>{31, 32, 33}, id => $"Person - {id}")
            };


            _syncFacts = new List<DuplicatesEntityViewModel>();

            _syncCitations = new List<DuplicatesEntityViewModel>();
            for (var i = 0; i < 20; i++)
                _syncCitations.Add(new DuplicatesEntityViewModel((i + 1) * 1000, new List<int> {(i + 1) * 1000 + 11, (i + 1) * 1000 + 12, (i + 1) * 1000 + 13}, id => $"Citation - {id}"));

            _otherPeople = new List<DuplicatesEntityViewModel>();
            _otherPeople.Add(new DuplicatesEntityViewModel(1, new List<int> { 11, 12, 13, 14 }, id => $"OPerson - {id}"));
            _otherPeople.Add(new DuplicatesEntityViewModel(2, new List<int> { 21, 22, 23 }, id => $"OPerson - {id}"));
            _otherPeople.Add(new DuplicatesEntityViewModel(3, new List<int> { 31, 32, 33 }, id => $"OPerson - {id}"));

            _otherFacts = new List<DuplicatesEntityViewModel>();

            _otherCitations = new List<DuplicatesEntityViewModel>();
            for(var i = 0; i < 20; i++)
                _otherCitations.Add(new DuplicatesEntityViewModel((i + 1) * 1000, new List<int> { (i + 1) * 1000 + 11, (i + 1) * 1000 + 12, (i + 1) * 1000 + 13 }, id => $"OCitation - {id}"));

            FlatLists();
        }

        private void FlatLists()
        {
            _syncPeopleFlat = FlatList(_syncPeople);
            _syncFactsFlat = FlatList(_syncFacts);
            _syncCitationsFlat = FlatList(_syncCitations);

            _otherPeopleFlat = FlatList(_otherPeople);
            _otherFactsFlat = FlatList(_otherFacts);
            _otherCitationsFlat = FlatList(_otherCitations);
        }

        /// <summary>
        /// Turns each entity into one row per duplicate, with the origin name only on its first
        /// row, then adds a blank separator row. Example: A with duplicates d1 and d2, and B with
        /// d3, give the rows (A,d1), (null,d2), blank, (B,d3). An entity with no duplicates adds
        /// only a separator row.
        /// </summary>
        private List<Info> FlatList(IEnumerable<DuplicatesEntityViewModel> srcLst)
        {
            var lst = new List<Info>();

            foreach (var item in srcLst)
            {
                var isFirst = true;
                foreach (var dpl in item.Duplicates)
                {
                    lst.Add(new Info
                    {
                        OriginName = isFirst ? item.Origin : null,
                        DuplicateName = dpl.Title,
                        IsChecked = dpl.MustBeDeleted
                    });

                    isFirst = false;
                }

                lst.Add(new Info
                {
                    OriginName = null,
                    DuplicateName = null,
                    IsChecked = false
                });
            }

            // Drops the separator after the last entity. An empty source gives an empty list.
            if (lst.Count > 0) lst.RemoveAt(lst.Count - 1);

            return lst;
        }

        public float PageContentWidth => 700;


        /// <summary>
        /// True when any of the three sync lists has at least one row, with separator rows counted
        /// as rows too.
        /// </summary>
        public bool IsCheckedSyncDuplicatesExist => _syncPeopleFlat.Count > 0 || _syncFactsFlat.Count > 0 || _syncCitationsFlat.Count > 0;

        public bool IsCheckedSyncPersonExist => _syncPeopleFlat.Count > 0;

        public IList<Info> SyncPeople => _syncPeopleFlat;

        public bool IsCheckedSyncFactsExist => _syncFactsFlat.Count > 0;

        public IList<Info> SyncFacts => _syncFactsFlat;

        public bool IsCheckedSyncCitationsExist => _syncCitationsFlat.Count > 0;

        public IList<Info> SyncCitations => _syncCitationsFlat;

        public bool IsCheckedOtherDuplicatesExist => _otherPeopleFlat.Count > 0 || _otherFactsFlat.Count > 0 || _otherCitationsFlat.Count > 0;

        public bool IsCheckedOtherPersonExist => _otherPeopleFlat.Count > 0;

        public IList<Info> OtherPeople => _otherPeopleFlat;

        public bool IsCheckedOtherFactsExist => _otherFactsFlat.Count > 0;

        public IList<Info> OtherFacts => _otherFactsFlat;

        public bool IsCheckedOtherCitationsExist => _otherCitationsFlat.Count > 0;

        public IList<Info> OtherCitations => _otherCitationsFlat;
        
        /// <summary>
        /// Built on the first read and then cached, so the generator runs at most once for display.
        /// </summary>
        public FlowDocument Document => _flowDocument ?? (_flowDocument = GenerateReport());

        private FlowDocument GenerateReport()
        {
            var reportGenerator = new ReportGenerator();
            return reportGenerator.CreateFlowDocument(_pageSize, _pagePadding, this);
        }

        public RelayCommand SaveToPdfCmd => _saveToPdfCommand;

        private void SaveToPdf()
        {
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Pdf file (*.pdf)|*.pdf",
                InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)
            };

            // ShowDialog returns a nullable bool, so only an explicit true goes on; cancelling or
            // closing the dialog does nothing.
            if (saveFileDialog.ShowDialog() == true)
            {
                var tempFileName = System.IO.Path.GetTempFileName();
                // The XPS package is written and disposed before conversion, so the temporary file
                // is complete and closed when the converter reads it.
                using (var xpsPackage = System.IO.Packaging.Package.Open(tempFileName, System.IO.FileMode.Create))
                {
                    using (var xpsDoc = new System.Windows.Xps.Packaging.XpsDocument(xpsPackage, System.IO.Packaging.CompressionOption.NotCompressed))
                    {
                        // A new document is generated here; the cached Document instance is not
                        // reused.
                        var flowDocument = GenerateReport();

                        var packaging = new System.Windows.Xps.Serialization.XpsPackagingPolicy(xpsDoc);
                        var manager = new System.Windows.Xps.Serialization.XpsSerializationManager(packaging, false);

                        var paginator = ((IDocumentPaginatorSource)flowDocument).DocumentPaginator;
                        paginator.PageSize = _pageSize;

                        manager.SaveAsXaml(paginator);
                    }
                }

                try
                {
                    PdfSharp.Xps.XpsConverter.Convert(tempFileName, saveFileDialog.FileName, 0);
                    // Starts a process for the saved PDF's path so that the file is opened for
                    // viewing.
                    System.Diagnostics.Process.Start(saveFileDialog.FileName);
                }
                catch (Exception)
                {
                    // Any failure during conversion or opening shows the same generic message.
                    MessageBox.Show("Error on saving");
                }
                finally
                {
                    // Clean-up.
                    try
                    {
                        // The temporary file is deleted whether or not conversion worked, and a
                        // failed delete is ignored.
                        System.IO.File.Delete(tempFileName);
                    }
                    catch { }
                }
            }
        }
    }
}
