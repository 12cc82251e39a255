/*
 * Lets the designer edit a ColumnListView's columns through its own column set, then rebuilds the
 * visible columns from what was edited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;


public partial class ColumnListView : System.Windows.Forms.ListView, System.ComponentModel.ISupportInitialize
{

    internal class ColumnHeaderCollectionEditor : CollectionEditor
    {

        public ColumnHeaderCollectionEditor(Type type) : base(type)
        {
        }

        /// <summary>
        /// Items added in the editor are created as SetColumnHeader.
        /// </summary>
        protected override Type CreateCollectionItemType()
        {
            return typeof(SetColumnHeader);
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            ListView.ColumnHeaderCollection columns = (ListView.ColumnHeaderCollection)value;
            ColumnListView listView;

            // An empty collection has no header to reach the owning control, so a temporary one is
            // added to read its ListView, then removed, and the column set is emptied to match.
            if (columns.Count == 0)
            {
                columns.Add(new SetColumnHeader());
                listView = (ColumnListView)columns[0].ListView;
                columns.Clear();
                listView.ColumnSet().Clear();
            }
            else
            {
                listView = (ColumnListView)columns[0].ListView;
            }

            // The base editor's return value is ignored; the edited column set is read back
            // through ColumnsFor.
            base.EditValue(context, provider, listView.ColumnSet());
            List<SetColumnHeader> headers = listView.ColumnsFor(View.Details);

            // Replaces all headers with the edited set, in the order ColumnsFor returns them.
            listView.ShownColumns().Clear();
            listView.ShownColumns().AddRange(headers.ToArray());
            return listView.ShownColumns();
        }
    }
}
