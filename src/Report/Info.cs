/*
 * Holds one report row: the original's name, the duplicate's name, and whether it is marked.
 */
namespace FTM.UI.ExDuplicates.Report
{
    public class Info
    {
        public string OriginName { get; set; }
        public string DuplicateName { get; set; }
        public bool IsChecked { get; set; }
    }
}
