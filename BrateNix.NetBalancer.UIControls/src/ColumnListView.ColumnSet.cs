using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// A list view whose column set is kept apart from the columns it shows: the designer edits the set,
/// and the view shows the columns of the set that belong to it.
/// </summary>
public partial class ColumnListView
{
    private readonly List<SetColumnHeader> columnSet = new List<SetColumnHeader>();

    /// <summary>The column set.</summary>
    internal List<SetColumnHeader> ColumnSet() => columnSet;

    /// <summary>The columns shown.</summary>
    internal ColumnHeaderCollection ShownColumns() => Columns;

    /// <summary>The columns of the set that a view shows: all of them in Details, none in the others.</summary>
    internal List<SetColumnHeader> ColumnsFor(View view) => view == View.Details ? new List<SetColumnHeader>(columnSet) : new List<SetColumnHeader>();

    public void BeginInit()
    {
    }

    public void EndInit()
    {
        ShownColumns().Clear();
        ShownColumns().AddRange(ColumnsFor(View).ToArray());
    }
}

/// <summary>
/// A column of a ColumnListView's set.
/// </summary>
internal class SetColumnHeader : ColumnHeader
{
}
