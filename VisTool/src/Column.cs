/*
 * Describes one database column from its schema row. The row's DATA_TYPE code is turned into an
 * OleDbType through the shared DataTypeDictionary, and a size is recorded for two of the codes.
 */
using System;
using System.Data.OleDb;
using System.Data;
using System.Data.Common;

namespace VisTool
{
    public class Column
    {
        private OleDbType columnType;
        /// <summary>
        /// Stays 0 for every code other than 130 and 3.
        /// </summary>
        private long size = 0;
        private Table table;
        private DataRow schema;

        private String name;


        public OleDbType Type
        {
            get { return columnType; }
        }

        public Table Table
        {
            set { table = value; }
            get { return table; }
        }

        public String Name
        {
            get { return name; }
        }

        public String FullName
        {
            // A null Table makes this throw NullReferenceException.
            get { return table.Name + "." + name; }
        }

        public Column(String name, Table table, DataRow schema, DataTypeDictionary typeDictionary)
        {
            this.name = name;
            this.table = table;
            this.schema = schema;
            Int32 type;

            type = Int32.Parse("" + schema["DATA_TYPE"]);

            // A code with no dictionary row yields OleDbType.Error.
            columnType = typeDictionary.getOleDb(type);

            if (type == 130)//varWhar
                size = Int64.Parse("" + schema["CHARACTER_MAXIMUM_LENGTH"]);
            else if (type == 3)//integer
                size = Int32.MaxValue;
        }
    }
}
