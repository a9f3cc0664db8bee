/*
 * Shows a FileList in a grid, one row per FileItem kept in the row's Tag, with cells filled by
 * reflection from FileItem properties that match each column's DataPropertyName or Name. Bind must
 * run first: it fills the grid and then follows the list's ListChanged events to add, refresh or
 * drop rows. UpdateGrid and UpdateColors re-read every row on demand. SaveSettings and
 * ApplySettings carry column order and widths through the user settings as string lists indexed
 * like the Columns collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Specialized;

namespace TurboCharger
{
    public class FileListControl : DataGridView
    {
        /// <summary>
        /// Container for designer-created components; Dispose releases it together with the grid.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion

        /// <summary>
        /// The list shown by the grid; it stays null until Bind runs, and the loading and event
        /// methods read it.
        /// </summary>
        private FileList Files;

        public FileListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores each column's DisplayIndex and then its Width as strings, in Columns order, so
        /// entry i of each list belongs to column i; both lists are created if missing and emptied
        /// before refilling.
        /// </summary>
        public void SaveSettings()
        {
            if (Properties.Settings.Default.QueueListColumnOrder == null)
            {
                Properties.Settings.Default.QueueListColumnOrder = new StringCollection();
            }
            Properties.Settings.Default.QueueListColumnOrder.Clear();
            foreach (DataGridViewColumn col in this.Columns)
            {
                Properties.Settings.Default.QueueListColumnOrder.Add(col.DisplayIndex.ToString());
            }
            if (Properties.Settings.Default.QueueListColumnWidths == null)
            {
                Properties.Settings.Default.QueueListColumnWidths = new StringCollection();
            }
            Properties.Settings.Default.QueueListColumnWidths.Clear();
            foreach (DataGridViewColumn col in this.Columns)
            {
                Properties.Settings.Default.QueueListColumnWidths.Add(col.Width.ToString());
            }
        }
        /// <summary>
        /// Reads the lists back by position: entry i sets column i, a shorter list leaves the
        /// remaining columns as they are, and extra entries are ignored. For example, a saved order
        /// of 2,0,1 shows the first column third. A bad number or an out-of-range value throws, is
        /// logged, and skips every later step, including the widths if the order failed.
        /// </summary>
        public void ApplySettings()
        {
            try
            {
                if (Properties.Settings.Default.QueueListColumnOrder != null)
                {
                    for (int i = 0; i < this.Columns.Count; i++)
                    {
                        if (Properties.Settings.Default.QueueListColumnOrder.Count > i)
                        {
                            int value = Convert.ToInt32(
                                Properties.Settings.Default.QueueListColumnOrder[i]);
                            this.Columns[i].DisplayIndex = value;
                        }
                    }
                }
                if (Properties.Settings.Default.QueueListColumnWidths != null)
                {
                    for (int i = 0; i < this.Columns.Count; i++)
                    {
                        if (Properties.Settings.Default.QueueListColumnWidths.Count > i)
                        {
                            int value = Convert.ToInt32(
                                Properties.Settings.Default.QueueListColumnWidths[i]);
                            this.Columns[i].Width = value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TCLogger.WriteError(ex);
            }
        }
        /// <summary>
        /// Made from the grid's Font on the first UpdateColors call, so a later change to the
        /// grid's Font does not reach them.
        /// </summary>
        private Font bold, regular;

        public void UpdateColors()
        {
            // The fonts are made once and kept, as the timer calls this every second.
            if (bold == null) bold = new Font(this.Font, FontStyle.Bold);
            if (regular == null) regular = new Font(this.Font, FontStyle.Regular);
            foreach (DataGridViewRow row in this.Rows)
            {
                // The first character of the Type text picks the color: U gives red, D green,
                // anything else black.
                string type = row.Cells["Type"].Value.ToString();
                string status = String.Empty;
                if (row.Cells["Status"].Value != null)
                {
                    status = row.Cells["Status"].Value.ToString();
                }
                // Aborted and Unknown rows turn gray whatever their type; statuses are compared as
                // enum names in text, and an empty Status cell falls through to the type test.
                if (status == FileStatus.Aborted.ToString() ||
                    status == FileStatus.Unknown.ToString())
                {
                    row.DefaultCellStyle.ForeColor = Color.Gray;
                }
                else if (type[0] == 'U')
                {
                    row.DefaultCellStyle.ForeColor = Color.Red;
                }
                else if (type[0] == 'D')
                {
                    row.DefaultCellStyle.ForeColor = Color.Green;
                }
                else
                {
                    row.DefaultCellStyle.ForeColor = Color.Black;
                }

                // Weight is set apart from color: Running and Recommend rows are bold and keep the
                // color chosen by type.
                if (status == FileStatus.Running.ToString() ||
                    status == FileStatus.Recommend.ToString())
                {
                    row.DefaultCellStyle.Font = bold;
                }
                else
                {
                    row.DefaultCellStyle.Font = regular;
                }
            }
        }
        /// <summary>
        /// Fills the grid before subscribing, so rows are built once from the current list and
        /// later changes arrive as events.
        /// </summary>
        public void Bind(FileList list)
        {
            this.Files = list;
            this.LoadGrid();
            Files.ListChanged += new ListChangedEventHandler(Files_ListChanged);
        }
        private void LoadGrid()
        {
            this.Rows.Clear();
            foreach (FileItem item in Files)
            {
                LoadItemToGrid(item);
            }
        }
        /// <summary>
        /// Appends the row at the end of the grid and stores the item in Tag, which FindRow,
        /// UpdateGrid and RemoveMissingRows use to match rows to items by reference.
        /// </summary>
        private void LoadItemToGrid(FileItem item)
        {
            int index = this.Rows.Add();
            DataGridViewRow row = this.Rows[index];
            row.Tag = item;
            UpdateItemInGrid(item, row);
        }
        private void UpdateItemInGrid(FileItem item, DataGridViewRow row)
        {
            if (item == null || row == null) return;
            foreach (DataGridViewColumn col in this.Columns)
            {
                // The column name is used as a FileItem property name; columns with no such public
                // property keep whatever value they have.
                string fieldname = col.DataPropertyName;
                if (fieldname == null || fieldname == "") fieldname = col.Name;
                System.Reflection.PropertyInfo pi = typeof(FileItem).GetProperty(fieldname);
                if (pi != null)
                {
                    object value = pi.GetValue(item, null);
                    if (row.Cells[col.Index].Value != value)
                    {
                        row.Cells[col.Index].Value = value;
                    }
                }
            }
        }
        /// <summary>
        /// Re-reads every row's cells from the item held in its Tag.
        /// </summary>
        public void UpdateGrid()
        {
            foreach (DataGridViewRow row in Rows)
            {
                FileItem item = (FileItem)row.Tag;
                UpdateItemInGrid(item, row);
            }
        }
        private DataGridViewRow FindRow(FileItem item)
        {
            if (item == null) return null;
            foreach (DataGridViewRow row in this.Rows)
            {
                if (row.Tag == item)
                {
                    return row;
                }
            }
            return null;
        }
        /// <summary>
        /// Removes only the first row whose item is gone from Files and returns at once, since
        /// removing a row changes the collection being enumerated; one call handles one deletion.
        /// </summary>
        private void RemoveMissingRows()
        {
            foreach (DataGridViewRow row in this.Rows)
            {
                FileItem item = (FileItem)row.Tag;
                if (!Files.Contains(item))
                {
                    this.Rows.Remove(row);
                    return;
                }
            }
        }
        /// <summary>
        /// Reset rebuilds all rows; ItemAdded appends the new row at the grid's end even when the
        /// list inserted the item elsewhere; ItemChanged and ItemMoved refresh the matching row's
        /// cells but leave row order unchanged.
        /// </summary>
        private void Files_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.Reset)
            {
                LoadGrid();
            }
            else if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                FileItem item = Files[e.NewIndex];
                LoadItemToGrid(item);
            }
            else if (e.ListChangedType == ListChangedType.ItemChanged ||
                e.ListChangedType == ListChangedType.ItemMoved)
            {
                FileItem item = Files[e.NewIndex];
                if (item != null)
                {
                    DataGridViewRow row = FindRow(item);
                    if (row != null)
                        UpdateItemInGrid(item, row);
                }
            }
            else if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                // The deleted item is already gone from Files, so NewIndex can't name it; the rows
                // are scanned for an item the list no longer contains.
                RemoveMissingRows();
            }
        }
    }
}
