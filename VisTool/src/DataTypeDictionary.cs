/*
 * Maps numeric DATA_TYPE codes from an OLE DB schema to OleDbType values, using a two-column
 * DataTable as the lookup. Four codes are listed, and getOleDb falls back to OleDbType.Error for
 * the rest.
 */
using System;
using System.Data;
using System.Data.OleDb;


namespace VisTool
{
    public class DataTypeDictionary
    {
        public DataTypeDictionary()
        {
            init();
        }

        /// <summary>
        /// Builds a fresh table on each call, so calling it again discards the rows and rebuilds
        /// the same four.
        /// </summary>
        public void init()
        {
            typeDictionary = new DataTable();

            DataColumn value = new DataColumn("value", typeof(Int32));
            typeDictionary.Columns.Add(value);
            DataColumn oleDb = new DataColumn("OleDb", typeof(Object));
            typeDictionary.Columns.Add(oleDb);

            DataRow row = typeDictionary.NewRow();
            row["value"] = 3;
            row["OleDb"] = OleDbType.Integer;
            typeDictionary.Rows.Add(row);

            row = typeDictionary.NewRow();
            row["value"] = 130;
            row["OleDb"] = OleDbType.VarWChar;
            typeDictionary.Rows.Add(row);

            row = typeDictionary.NewRow();
            row["value"] = 135;
            row["OleDb"] = OleDbType.DBTimeStamp;
            typeDictionary.Rows.Add(row);

            row = typeDictionary.NewRow();
            row["value"] = 7;
            row["OleDb"] = OleDbType.Date;
            typeDictionary.Rows.Add(row);

        }

        public OleDbType getOleDb(Int32 value)
        {
            DataRow[] foundRows = null;
            // A filter such as "value=130" selects by the integer column; only the first matching
            // row is used.
            foundRows = typeDictionary.Select("value=" + value);

            if (foundRows.Length > 0)
                return (OleDbType)foundRows[0]["OleDb"];

            return OleDbType.Error;
        }

        private DataTable typeDictionary;
    }

}
