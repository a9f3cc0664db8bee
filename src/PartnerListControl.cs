/*
 * Provides a DataGridView for the partner list. SaveSettings writes each column's width as text
 * into the application settings, in column order. ApplySettings reads the widths back by the same
 * positions. UpdateColors shows online partners in green and the other partners in black.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

namespace TurboCharger
{
    public partial class PartnerListControl : DataGridView
    {
        public PartnerListControl()
        {
            InitializeComponent();
        }

        public void SaveSettings()
        {
            // A null collection is replaced so that Clear and Add have a target.
            if (TurboCharger.Properties.Settings.Default.PartnerListColumnWidths == null) TurboCharger.Properties.Settings.Default.PartnerListColumnWidths = new StringCollection();
            TurboCharger.Properties.Settings.Default.PartnerListColumnWidths.Clear();
            foreach (DataGridViewColumn column in this.Columns)
            {
                // Widths are stored by column position, not by name, so restoring them relies on
                // the same column order.
                TurboCharger.Properties.Settings.Default.PartnerListColumnWidths.Add(column.Width.ToString());
            }
        }

        public void ApplySettings()
        {
            try
            {
                if (TurboCharger.Properties.Settings.Default.PartnerListColumnWidths != null)
                {
                    for (int i = 0; i < this.Columns.Count; i++)
                    {
                        // Columns past the stored count keep their width. For example, 3 stored
                        // widths and 5 columns leave columns 3 and 4 as they are.
                        if (TurboCharger.Properties.Settings.Default.PartnerListColumnWidths.Count > i)
                        {
                            // A non-numeric entry throws and ends the loop, leaving the columns
                            // before it already resized. The error is logged.
                            int w = Convert.ToInt32(TurboCharger.Properties.Settings.Default.PartnerListColumnWidths[i]);
                            this.Columns[i].Width = w;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                TCLogger.WriteError(exc);
            }
        }

        public void UpdateColors()
        {
            try
            {
                foreach (DataGridViewRow row in this.Rows)
                {
                    // A row without a status value keeps its current color.
                    if (row.Cells["StatusText"] != null && row.Cells["StatusText"].Value != null)
                    {
                        string partnerStatus = row.Cells["StatusText"].Value.ToString();
                        // The cell text is compared with the enum's name, so any other text,
                        // including other statuses, turns the row black.
                        if (partnerStatus == PartnerStatus.Online.ToString()) row.DefaultCellStyle.ForeColor = Color.Green;
                        else row.DefaultCellStyle.ForeColor = Color.Black;
                    }

                }
            }
            catch (Exception exc)
            {
                TCLogger.WriteError(exc);
            }
        }

    }
}
