using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// A list view whose column set is kept apart from the columns it shows: the designer edits the set,
/// and the view shows the columns of the set that belong to it.
/// </summary>
public partial class ColumnListView
{
    private readonly List<cs> columnSet = new List<cs>();

    /// <summary>The column set.</summary>
    internal List<cs> ak() => columnSet;

    /// <summary>The columns shown.</summary>
    internal ColumnHeaderCollection au() => Columns;

    /// <summary>The columns of the set that a view shows: all of them in Details, none in the others.</summary>
    internal List<cs> b(View view) => view == View.Details ? new List<cs>(columnSet) : new List<cs>();

    public void BeginInit()
    {
    }

    public void EndInit()
    {
        au().Clear();
        au().AddRange(b(View).ToArray());
    }
}

/// <summary>
/// A column of a ColumnListView's set.
/// </summary>
internal class cs : ColumnHeader
{
}
