/*
 * Drives the example form's DataGridView against a three-row SQLite table through ODBC. It checks
 * the columns, then a descending sort on Country, then that a cell edit reaches the database, and
 * then that the grid's own Delete-key handling removes both the row and the database record.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infralution.VirtualData.Example;
using Xunit;

namespace Infralution.VirtualData.Tests
{
    [Collection("ODBC")]
    public class ExampleTests
    {
        private readonly OdbcFixture _odbc;

        public ExampleTests(OdbcFixture odbc)
        {
            _odbc = odbc;
        }

        [Fact]
        public void TheGridShowsSortsEditsAndDeletesRows()
        {
            string connectionString = _odbc.CreateDatabase(
                "CREATE TABLE Customers (CustomerID TEXT PRIMARY KEY, CompanyName TEXT, Country TEXT)",
                "INSERT INTO Customers VALUES ('ALFKI', 'Alfreds', 'Germany'), ('BONAP', 'Bon app', 'France'), ('WOLZA', 'Wolski', 'Poland')");
            using (ExampleForm form = new ExampleForm(connectionString, "Customers", "CustomerID", "SELECT * FROM Customers"))
            {
                form.Show();
                DataGridView grid = form.Grid;
                Assert.Equal(new[] { "CustomerID", "CompanyName", "Country" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                Assert.Equal(3, grid.Rows.Count);

                // Descending by Country gives Poland, Germany, France, so the rows become WOLZA,
                // ALFKI, BONAP.
                grid.Sort(grid.Columns["Country"], ListSortDirection.Descending);
                Assert.Equal(new object[] { "WOLZA", "ALFKI", "BONAP" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));

                // After the sort, row 1 is ALFKI, so this edit must reach that row in the
                // database.
                grid.Rows[1].Cells["CompanyName"].Value = "Alfreds Futterkiste";
                Assert.Equal("Alfreds Futterkiste", OdbcFixture.Execute(connectionString, "SELECT CompanyName FROM Customers WHERE CustomerID = 'ALFKI'"));

                // the Delete key on a selected row
                grid.Rows[0].Selected = true;
                // DataGridView.ProcessDeleteKey is not public, so it is called through reflection
                // to act as a Delete key press on the selected row, which is WOLZA.
                typeof(DataGridView).GetMethod("ProcessDeleteKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { Keys.Delete });
                Assert.Equal(2, grid.Rows.Count);
                Assert.Equal(0L, Convert.ToInt64(OdbcFixture.Execute(connectionString, "SELECT COUNT(*) FROM Customers WHERE CustomerID = 'WOLZA'")));
            }
        }
    }
}
