/*
 * Loads a CSV file into a DataTable and keeps a current-row cursor over it. The constructor reads
 * the file once. Each navigation method reads the file again before it moves the cursor, so edits
 * made between calls are picked up. When the file is missing, CreateCSVDataSource returns null and
 * the `??` keeps the previous table. Column names come from the file's header record, else from
 * HeaderList, else "ColumnN". Columns can then be retyped from ColumnTypes. GetCurrentItem reads
 * one field of the row at the cursor.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LumenWorks.Framework.IO.Csv;
using System.Windows;

namespace RalteVia
{
    public class CSVDataSource
    {
        #region -------------------------------------- Properties

        /// <summary>
        /// Path of the CSV file, read again on every refresh and on every cursor move.
        /// </summary>
        private string _SourceFile;
        /// <summary>
        /// When true, the file's first record supplies the column names and HeaderList is not
        /// consulted.
        /// </summary>
        private bool _HasHeaders;
        /// <summary>
        /// Column names used only when the file has no header record. Positions beyond its count
        /// fall back to "ColumnN".
        /// </summary>
        private List<string> _HeaderList;
        /// <summary>
        /// Type names matched to columns by position and compared case-insensitively (TEXT, NUMBER,
        /// DECIMAL, DATETIME). Any other name leaves the column as string.
        /// </summary>
        private List<string> _ColumnTypes;

        public int id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Null only when the file was missing at construction. It then stays null, because every
        /// method below returns early on null instead of reloading.
        /// </summary>
        private DataTable _ReturnTable;
        public DataTable ReturnTable
        {
            get
            {
                return _ReturnTable;
            }
        }
        #endregion Properties ------------------------------

        #region ------- Index navigation functions for data sources
        /// <summary>
        /// Zero-based row position. A reload does not clamp it, so a table that shrank can leave it
        /// past the end; GetCurrentItem's bounds check covers that.
        /// </summary>
        private  int _currentIndex;

        /// <summary>
        /// Retrieve the index for the current row
        /// </summary>
        public int GetCurrentIndex
        {
            get
            {
                return _currentIndex;
            }
        }

        public void SetFirstIndex()
        {
            if (ReturnTable == null)
                return;
            // Reloads so the cursor moves over current file content. On an empty table the index
            // is left as it was; the other navigation methods follow the same pattern.
            _ReturnTable = CreateCSVDataSource() ?? _ReturnTable;
            if (ReturnTable.Rows.Count == 0)
                return;
            _currentIndex = 0;
        }

        public void SetLastIndex()
        {
            if (ReturnTable == null)
                return;
            _ReturnTable = CreateCSVDataSource() ?? _ReturnTable;
            if (ReturnTable.Rows.Count == 0)
                return;
            _currentIndex = ReturnTable.Rows.Count - 1;
        }

        public void IncrementIndex()
        {
            if (ReturnTable == null)
                return;
            _ReturnTable = CreateCSVDataSource() ?? _ReturnTable;
            if (ReturnTable.Rows.Count == 0)
                return;
            // Wraps at the end: with 3 rows, index 2 becomes 0. An index left past the end by a
            // shrinking reload also goes to 0.
            if (_currentIndex < ReturnTable.Rows.Count - 1)
                _currentIndex++;
            else
                _currentIndex = 0;
        }

        public void DecrementIndex()
        {
            if (ReturnTable == null)
                return;
            _ReturnTable = CreateCSVDataSource() ?? _ReturnTable;
            if (ReturnTable.Rows.Count == 0)
                return;
            // Wraps at the start: with 3 rows, index 0 becomes 2.
            if (_currentIndex > 0)
                _currentIndex--;
            else
                _currentIndex = ReturnTable.Rows.Count - 1;
        }

        public void RandomIndex()
        {
            if (ReturnTable == null)
                return;
            _ReturnTable = CreateCSVDataSource() ?? _ReturnTable;
            if (ReturnTable.Rows.Count == 0)
                return;
            // A new clock-seeded Random is made on each call. Next's bound is exclusive, so the
            // index falls in 0..Count-1.
            Random rd = new Random();
            _currentIndex = rd.Next(ReturnTable.Rows.Count);
        }

        public string GetCurrentItem(String FieldName)
        {
            if (ReturnTable == null)
                return "";
            // Returns "" when the table is empty or the cursor is past the last row. A FieldName
            // that names no column makes the DataRow indexer throw.
            if (_currentIndex < ReturnTable.Rows.Count && ReturnTable.Rows.Count > 0)
                return (ReturnTable.Rows[_currentIndex][FieldName].ToString());
            else
                return "";
        }
        #endregion ----------- Row navigation.  
        /// <summary>
        /// Reloads the table but leaves the cursor alone, and the return value is always "".
        /// </summary>
        public string RefreshDataSource()
        {
            if (ReturnTable == null)
                return "";
            // A file that is briefly missing keeps the current table.
            _ReturnTable = CreateCSVDataSource() ?? _ReturnTable;
            return "";
        }



        /// <summary>
        /// The file is read immediately. If it does not exist, a message box is shown and
        /// ReturnTable stays null for the life of the object.
        /// </summary>
        public CSVDataSource(string SourceFile, bool HasHeaders, List<string> HeaderList, List<string> ColumnTypes)
        {
            _SourceFile = SourceFile;
            _HasHeaders = HasHeaders;
            _HeaderList = HeaderList;
            _ColumnTypes = ColumnTypes;
            _ReturnTable = CreateCSVDataSource();
        }

        private DataTable CreateCSVDataSource()
        {
            // A missing file is reported to the user, and null lets callers keep their current
            // table.
            if (!File.Exists(_SourceFile))
            {
                System.Windows.MessageBox.Show("Cannot find DataSource " + _SourceFile);
                return null;
            }

            DataTable table = new DataTable();

            try
            {
                using (CsvReader csv = new CsvReader(new StreamReader(_SourceFile), _HasHeaders))
                {
                    // Records shorter than the field count are padded with empty strings instead
                    // of raising an error.
                    csv.MissingFieldAction = MissingFieldAction.ReplaceByEmpty;
                    // The file's field count sizes every row array and, without a header record,
                    // the number of columns.
                    int fieldCount = csv.FieldCount;
                    if (_HasHeaders)
                    {
                        string[] headers = csv.GetFieldHeaders();

                        for (int i = 0; i < headers.Count(); i++)
                        {
                            string columnName;

                            // A blank header at position 2 becomes "Column2". A repeated header
                            // name makes Columns.Add throw DuplicateNameException, which the outer
                            // catch reports.
                            if (headers[i] == null || headers[i] == "")
                            {
                                columnName = "Column" + i.ToString();
                            }
                            else
                                columnName = headers[i];

                            table.Columns.Add(columnName, typeof(string));
                        }
                    }
                    else if (_HeaderList != null)
                    {
                        // Example: fieldCount 4 with a HeaderList of two names gives the two
                        // names, then "Column2" and "Column3".
                        for (int i = 0; i < fieldCount; i++)
                        {
                            if (i < _HeaderList.Count())
                            {
                                table.Columns.Add(_HeaderList[i], typeof(string));
                            }
                            else
                                table.Columns.Add("Column" + i.ToString(), typeof(string));
                        }
                    }
                    else
                    {
                        for (int i = 0; i < fieldCount; i++)
                        {
                            table.Columns.Add("Column" + i.ToString(), typeof(string));
                        }
                    }
                    // Types are set before any row is added, so the DataTable converts each string
                    // field as the row is added.
                    if (_ColumnTypes != null && _ColumnTypes.Count > 0)
                    {
                        for (int i = 0; i <= _ColumnTypes.Count - 1; i++)
                        {
                            // Type entries beyond the number of columns are ignored.
                            if (i < table.Columns.Count)
                            {
                                switch (_ColumnTypes[i].ToUpper())
                                {
                                    case "TEXT":
                                        table.Columns[i].DataType = typeof(string);
                                        break;
                                    case "NUMBER":
                                        table.Columns[i].DataType = typeof(int);
                                        break;
                                    case "DECIMAL":
                                        table.Columns[i].DataType = typeof(decimal);
                                        break;
                                    case "DATETIME":
                                        table.Columns[i].DataType = typeof(System.DateTime);
                                        break;
                                }
                            }
                        }
                    }
                    while (csv.ReadNextRecord())
                    {
                        // A row whose field cannot be converted, such as "abc" in a NUMBER (int)
                        // column, throws in Rows.Add. It is dropped here and reading goes on.
                        try
                        {
                            object[] fields = new object[fieldCount];
                            for (int i = 0; i < fieldCount; i++)
                            {
                                fields[i] = csv[i];
                            }
                            table.Rows.Add(fields);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as an unreadable file or a duplicate column name, is
                // shown to the user. The table built so far, possibly with no rows, is still
                // returned; it is not null, so callers replace their current table with it.
                System.Windows.MessageBox.Show(ex.Message);
            }
            return table;
        }
    }
}
