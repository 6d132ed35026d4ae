/*
 * A window that shows rows of one table from the Maps.Hotmap database in a grid and resizes itself
 * to the content. FillData loads every row, while FillDataWithConditions appends a WHERE clause to
 * the query. Both set the title, open an OleDb connection, bind a new DataTable to the grid and
 * then call updateSize. Double-clicking a single selected cell opens another DataViewForm on the
 * table named like the cell's column, filtered by the cell's value. The constructor must run
 * first, because dataGridView1 is created in InitializeComponent.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Data.OleDb;
using VisTool;
using System.Data.Odbc;

namespace uVisStudio.VisDatamap {
    /// <summary>
    /// A WinForms window that shows one table of the open map (Maps.Hotmap) in a grid and sizes
    /// itself to fit the content.
    /// </summary>
    public class DataViewForm : Form {
        private System.ComponentModel.IContainer components;
        private DataGridView dataGridView1;

        /// <summary>
        /// The components container is disposed only when disposing is true and it was created;
        /// base disposal always follows.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void SetTitle(string title) {
            this.Text = title + " DataView";
        }

        private void updateSize() {
            // The form starts at 50x50, and its maximum is the primary screen's working area less
            // 100 pixels each way. A Form clamps Width and Height to MaximumSize, so the values
            // set below never exceed it.
            this.AutoSizeMode = AutoSizeMode.GrowOnly;
            this.Size = new Size(50, 50);
            this.MinimumSize = new Size(50, 50);
            this.MaximumSize = new Size(Screen.PrimaryScreen.WorkingArea.Width - 100,Screen.PrimaryScreen.WorkingArea.Height - 100);
            // Sums only visible columns; after FillData these widths come from AutoResizeColumns,
            // after FillDataWithConditions they are the default column widths.
            int width = 0;
            foreach (DataGridViewColumn colum in dataGridView1.Columns)
                if(colum.Visible)
                    width += colum.Width;
            

            // Estimates 25 pixels per row plus 25 for the header, so 10 rows give 275.
            int height = dataGridView1.RowCount * 25 + 25;
            // When the estimated height plus 20 exceeds the maximum height, 17 more pixels of
            // width are added (76 instead of 59); with visible columns totalling 300, the width is
            // 376 or 359.
            if (height + 20 > this.MaximumSize.Height)
            {
                this.Width = width + 76;
            }
            else {
                this.Width = width + 59;
            }
            //width test
            // When the columns are too wide, a horizontal scrollbar appears, so 6 more pixels of
            // height (30 instead of 24) are allowed for it.
            if (width + 58 > this.MaximumSize.Width)
            {
                this.Height = height + 30;
            }
            else
            {
                this.Height = height + 24;
            }


            Console.WriteLine("dgv height: " + dataGridView1.Height.ToString() + " our height: " + height);
            Console.WriteLine("dgv width: " + dataGridView1.Width.ToString() + " our width: " + width);
        }

        /// <summary>
        /// Acts only when exactly one cell is selected; the column name is used as the table name.
        /// </summary>
        private void dataGridView1_CellContentDoubleClick(object sender, DataGridViewCellEventArgs e) {
            DataGridView dataGridView1 = (DataGridView)sender;
            DataGridViewSelectedCellCollection cell_collection = dataGridView1.SelectedCells;
            if (cell_collection.Count == 1) {
                var columnName = dataGridView1.Columns[cell_collection[0].ColumnIndex].Name;
                string conditions = "";
                try {
                    // getTable serves only as an existence check: if it throws, a message is shown
                    // and no new window opens.
                    var check = Maps.Hotmap.getTable(columnName);
                    // The cell value is put as text after the column name, so column Customer with
                    // value 7 gives " WHERE Customer = 7".
                    conditions = " WHERE " + columnName + " = " + Convert.ToString(cell_collection[0].Value);
                }catch(Exception){
                    MessageBox.Show("Couldnt find table named: " + columnName);
                    return;
                }
                // Each double-click opens a separate modeless window.
                DataViewForm frm = new DataViewForm();                
                frm.FillDataWithConditions(columnName, conditions);
                frm.Show();
            }
        }

        public void FillData(string tabel_name) {
            SetTitle(tabel_name);
            // The open map's database is used, so Maps.Hotmap must be set.
            using (OleDbConnection conn = new OleDbConnection(Maps.Hotmap.ConnectionString)) {
                conn.Open();
                // QuoteIdentifier is given the open connection so the provider's own quote
                // characters are used; this is why the connection is opened before the query is
                // built.
                string quotedTableName = new OleDbCommandBuilder().QuoteIdentifier(tabel_name, conn);
                using (OleDbDataAdapter adapter = new OleDbDataAdapter("SELECT * FROM " + quotedTableName, conn)) {
                    DataTable table = new DataTable();
                    adapter.Fill(table);
                    dataGridView1.DataSource = table;
                    // Columns are sized to their contents before updateSize sums their widths.
                    dataGridView1.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
                    dataGridView1.AllowUserToResizeColumns = true;
                }
                conn.Close();
            }
            updateSize();
        }

        public void FillDataWithConditions(string tabel_name,string conditions) {
            SetTitle(tabel_name);
            using (OleDbConnection conn = new OleDbConnection(Maps.Hotmap.ConnectionString)) {
                conn.Open();
                string quotedTableName = new OleDbCommandBuilder().QuoteIdentifier(tabel_name, conn);
                // The condition text is appended directly after the table name, so it must begin
                // with a space; an empty string returns all rows.
                using (OleDbDataAdapter adapter = new OleDbDataAdapter("SELECT * FROM " + quotedTableName + conditions, conn)) {
                    DataTable table = new DataTable();
                    adapter.Fill(table);
                    dataGridView1.DataSource = table;
                }
                conn.Close();
            }
            updateSize();
        }

        private void InitializeComponent() {
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            //
            // dataGridView1
            //
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(0, 0);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(341, 362);
            this.dataGridView1.TabIndex = 0;
            //
            // DataViewForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(341, 362);
            this.Controls.Add(this.dataGridView1);
            this.Name = "DataViewForm";
            this.Text = "DataViewForm";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);

        }

        public DataViewForm() {
            InitializeComponent();
        }
    }
}
