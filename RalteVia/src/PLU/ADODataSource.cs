using System;
using System.Data;
using System.Data.SqlClient;

namespace RalteVia.PLU
{
    /// <summary>
    /// A database query: Parameter1 is the SQL Server connection string and Parameter2 the SELECT
    /// statement, both run as the data source's settings hold them. DataTable holds the rows; it is
    /// empty, and a message is shown, when the query fails.
    /// </summary>
    public class ADODataSource
    {
        public DataTable DataTable { get; private set; }

        public ADODataSource(string ConnectionString, string Query)
        {
            DataTable = new DataTable();
            try
            {
                using (SqlConnection connection = new SqlConnection(ConnectionString))
                using (SqlDataAdapter adapter = new SqlDataAdapter(Query, connection))
                {
                    adapter.Fill(DataTable);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
