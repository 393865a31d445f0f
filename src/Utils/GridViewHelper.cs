/*
 * Declares a DependencyObject subclass with no members of its own.
 */
using System.Windows;

namespace FTM.UI.ExDuplicates.Utils
{
    public class GridViewHelper : DependencyObject
    {
    }
}
