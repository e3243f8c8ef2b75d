/*
 * Exercises VirtualRecordset against a fresh SQLite database per test: clauses, binding
 * properties, sorting, primary key lookup, delete, add, edit, refresh and notification suspension,
 * and connection-string changes. Every recordset from Customers() is sorted by CustomerID, so its
 * rows are ALFKI, BONAP, FRANK, O'HAR at indexes 0 to 3. Its ListChanged events collect in
 * _changes, which tests read or clear to check which notifications an operation raises.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xunit;

namespace Infralution.VirtualData.Tests
{
    [Collection("ODBC")]
    public class VirtualRecordsetTests
    {
        private readonly OdbcFixture _odbc;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own connection and its
        /// own database.
        /// </summary>
        private readonly VirtualConnection _connection = new VirtualConnection();
        private readonly List<ListChangedEventArgs> _changes = new List<ListChangedEventArgs>();

        public VirtualRecordsetTests(OdbcFixture odbc)
        {
            _odbc = odbc;
            // The doubled quotes store values that contain a quote ("Bon app'", "O'HAR",
            // "O'Hara"). This exercises quoting in primary key lookups and updates.
            _connection.ConnectionString = odbc.CreateDatabase(
                "CREATE TABLE Customers (CustomerID TEXT PRIMARY KEY, CompanyName TEXT, Country TEXT)",
                "INSERT INTO Customers VALUES ('ALFKI', 'Alfreds', 'Germany'), ('BONAP', 'Bon app''', 'France'), " +
                "('FRANK', 'Frankenversand', 'Germany'), ('O''HAR', 'O''Hara', 'Ireland')",
                "CREATE TABLE Orders (OrderID INTEGER PRIMARY KEY, CustomerID TEXT, Amount INTEGER)",
                "INSERT INTO Orders VALUES (10, 'ALFKI', 5), (11, 'BONAP', 7), (12, 'ALFKI', 9)");
        }

        /// <summary>
        /// Country is hidden with Browsable(false) and Label is computed. The binding tests expect
        /// the properties CustomerID, CompanyName and Label for this type.
        /// </summary>
        public class Customer : VirtualRecord
        {
            public string CompanyName
            {
                get { return (string)this["CompanyName"]; }
            }

            [Browsable(false)]
            public string Country
            {
                get { return (string)this["Country"]; }
            }

            public string Label
            {
                get { return this["CustomerID"] + " " + CompanyName; }
            }
        }

        private VirtualRecordset Customers()
        {
            VirtualRecordset customers = new VirtualRecordset(_connection, "Customers", "CustomerID", "SELECT * FROM Customers");
            customers.SortField = "CustomerID";
            customers.ListChanged += (sender, e) => _changes.Add(e);
            return customers;
        }

        private object Scalar(string query)
        {
            return OdbcFixture.Execute(_connection.ConnectionString, query);
        }

        private static string[] Names(PropertyDescriptorCollection properties)
        {
            return properties.Cast<PropertyDescriptor>().Select(p => p.Name).ToArray();
        }

        /// <summary>
        /// Enumerates through IEnumerable rather than the indexer, so the recordset's enumerator is
        /// tested as well.
        /// </summary>
        private static object[] Ids(VirtualRecordset recordset, string field)
        {
            return ((IEnumerable)recordset).Cast<VirtualRecord>().Select(r => r[field]).ToArray();
        }

        [Fact]
        public void BrowseGivesCountRecordsAndEnumerationForEachClause()
        {
            VirtualRecordset customers = Customers();
            // Only ALFKI and FRANK are in Germany, so the count is 2 and index 2 is out of range.
            customers.WhereClause = "Country = 'Germany'";

            Assert.Equal(2, customers.Count);
            Assert.Equal("FRANK", customers[1]["CustomerID"]);
            Assert.Equal("Alfreds", customers[0]["CompanyName"]);
            Assert.Equal(new object[] { "ALFKI", "FRANK" }, Ids(customers, "CustomerID"));
            Assert.Throws<ArgumentOutOfRangeException>(() => customers[2]);

            // Grouping gives ALFKI 5+9=14 and BONAP 7. HAVING > 10 leaves only ALFKI with a total
            // of 14.
            VirtualRecordset totals = new VirtualRecordset(_connection, "Orders", "CustomerID", "SELECT CustomerID, SUM(Amount) AS Total FROM Orders");
            totals.GroupByClause = "CustomerID";
            totals.HavingClause = "SUM(Amount) > 10";
            Assert.Single(totals);
            Assert.Equal(14, Convert.ToInt32(totals[0]["Total"]));
        }

        [Fact]
        public void BindingPropertiesFollowRecordTypeAndFieldOrder()
        {
            ITypedList plain = Customers();
            Assert.Equal(new[] { "CustomerID", "CompanyName", "Country" }, Names(plain.GetItemProperties(null)));

            VirtualRecordset typed = new VirtualRecordset(typeof(Customer), _connection, "Customers", "CustomerID", "SELECT * FROM Customers");
            PropertyDescriptorCollection properties = ((ITypedList)typed).GetItemProperties(null);
            Assert.Equal(new[] { "CustomerID", "CompanyName", "Label" }, Names(properties));
            Assert.Equal(typeof(string), properties["CompanyName"].PropertyType);
            Assert.IsType<Customer>(typed[0]);

            // Country is hidden and Missing is not a property, so both are dropped. CompanyName is
            // not listed, so it is left out too, leaving Label then CustomerID.
            typed.FieldOrder = new[] { "Label", "Country", "Missing", "CustomerID" };
            Assert.Equal(new[] { "Label", "CustomerID" }, Names(((ITypedList)typed).GetItemProperties(null)));
        }

        [Fact]
        public void SortFollowsSortFieldAndBindingListSort()
        {
            VirtualRecordset customers = Customers();
            customers.SortField = "CompanyName";
            customers.SortDirection = ListSortDirection.Descending;
            // Descending by CompanyName gives O'Hara, Frankenversand, Bon app', Alfreds.
            Assert.Equal(new object[] { "O'HAR", "FRANK", "BONAP", "ALFKI" }, Ids(customers, "CustomerID"));

            IBindingList list = customers;
            _changes.Clear();
            // ApplySort is expected to raise exactly one Reset and to report Country as the sort
            // property.
            list.ApplySort(((ITypedList)customers).GetItemProperties(null)["Country"], ListSortDirection.Ascending);
            Assert.Equal(ListChangedType.Reset, _changes.Single().ListChangedType);
            Assert.True(list.IsSorted);
            Assert.Equal("Country", list.SortProperty.Name);
            Assert.Equal(new object[] { "France", "Germany", "Germany", "Ireland" }, Ids(customers, "Country"));

            _changes.Clear();
            list.RemoveSort();
            Assert.Equal(ListChangedType.Reset, _changes.Single().ListChangedType);
            Assert.False(list.IsSorted);
            Assert.Null(list.SortProperty);
            Assert.Equal(4, customers.Count);
        }

        [Fact]
        public void FindUsingPrimaryKeyQuotesTextKeysAndMatchesNumericOnes()
        {
            VirtualRecordset customers = Customers();
            // O'HAR is last in CustomerID order, and its quote must survive the text criterion. A
            // missing key gives -1.
            Assert.Equal(3, customers.FindUsingPrimaryKey("O'HAR"));
            Assert.Equal(-1, customers.FindUsingPrimaryKey("NONE"));

            VirtualRecordset orders = new VirtualRecordset(_connection, "Orders", "OrderID", "SELECT * FROM Orders");
            orders.SortField = "OrderID";
            orders.SortDirection = ListSortDirection.Descending;
            // Sorted by OrderID descending, the rows are 12, 11, 10, so key 11 is at index 1.
            Assert.Equal(1, orders.FindUsingPrimaryKey(11));
            Assert.Equal(-1, orders.FindUsingPrimaryKey(13));

            IList list = customers;
            // Sorted by Country, other holds BONAP, ALFKI, FRANK, O'HAR. Its records are matched
            // in customers by key, not by reference: BONAP gives 1. Records of another table, or
            // non-records, give -1.
            VirtualRecordset other = new VirtualRecordset(_connection, "Customers", "CustomerID", "SELECT * FROM Customers");
            other.SortField = "Country";
            Assert.Equal(1, list.IndexOf(other[0]));
            Assert.True(list.Contains(other[3]));
            Assert.Equal(1, list.IndexOf(customers[1]));
            Assert.Equal(-1, list.IndexOf(orders[0]));
            Assert.Equal(-1, list.IndexOf("ALFKI"));
        }

        [Fact]
        public void DeleteRemovesRowsAndResetsTheList()
        {
            VirtualRecordset customers = Customers();
            Assert.Equal(4, customers.Count);

            customers.DeleteUsingPrimaryKey("O'HAR", true);
            Assert.Equal(3, customers.Count);
            Assert.Contains(_changes, e => e.ListChangedType == ListChangedType.Reset);

            IList list = customers;
            // Removing ALFKI leaves BONAP, FRANK. RemoveAt(1) then removes FRANK, which leaves one
            // row both in the list and in the table.
            list.Remove(customers[0]);
            list.RemoveAt(1);
            Assert.Equal(new object[] { "BONAP" }, Ids(customers, "CustomerID"));
            Assert.Equal(1L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM Customers")));
            // A record from a different recordset, even one with a key that exists here, is
            // rejected by Remove.
            Assert.Throws<ArgumentException>(() => list.Remove(Customers()[0]));
        }

        [Fact]
        public void AddNewInsertsTheRecordAndRaisesItemAdded()
        {
            VirtualRecordset customers = Customers();
            Assert.Equal(4, customers.Count);

            VirtualRecord record = customers.AddNew();
            record["CustomerID"] = "ANTON";
            record["CompanyName"] = "Antonio";
            // Only the two fields set are inserted, and Country is left out. ANTON sorts between
            // ALFKI and BONAP, so it lands at index 1 and ItemAdded reports 1.
            record.Update();

            Assert.Equal("Antonio", Scalar("SELECT CompanyName FROM Customers WHERE CustomerID = 'ANTON'"));
            Assert.Equal(5, customers.Count);
            Assert.Equal(1, record.RecordsetIndex);
            Assert.Equal("Antonio", customers[1]["CompanyName"]);
            Assert.Equal(ListChangedType.ItemAdded, _changes.Last().ListChangedType);
            Assert.Equal(1, _changes.Last().NewIndex);
        }

        [Fact]
        public void EditingABindingPropertyUpdatesTheRow()
        {
            VirtualRecordset customers = Customers();
            PropertyDescriptor companyName = ((ITypedList)customers).GetItemProperties(null)["CompanyName"];
            Assert.False(companyName.IsReadOnly);

            // Setting the property writes the value and updates the row at once. The UPDATE covers
            // only the changed field, so Country stays Ireland.
            companyName.SetValue(customers[3], "O'Hara & Sons");

            Assert.Equal("O'Hara & Sons", Scalar("SELECT CompanyName FROM Customers WHERE CustomerID = 'O''HAR'"));
            Assert.Equal("O'Hara & Sons", companyName.GetValue(customers[3]));
            Assert.Equal(ListChangedType.ItemChanged, _changes.Last().ListChangedType);
            Assert.Equal(3, _changes.Last().NewIndex);
            Assert.Equal("Ireland", Scalar("SELECT Country FROM Customers WHERE CustomerID = 'O''HAR'"));
        }

        [Fact]
        public void RefreshShowsOutsideChangesAndNotificationCanBeSuspended()
        {
            VirtualRecordset customers = Customers();
            Assert.Equal("Alfreds", customers[0]["CompanyName"]);
            // An outside change stays invisible until Refresh, because the recordset keeps the
            // rows it already read.
            Scalar("UPDATE Customers SET CompanyName = 'Changed' WHERE CustomerID = 'ALFKI'");
            Assert.Equal("Alfreds", customers[0]["CompanyName"]);

            // While suspended, Refresh loads new data but raises nothing. Resuming raises a single
            // Reset.
            customers.SuspendChangeNotification();
            customers.Refresh();
            Assert.Empty(_changes);
            Assert.Equal("Changed", customers[0]["CompanyName"]);
            customers.ResumeChangeNotification();
            Assert.Equal(ListChangedType.Reset, _changes.Single().ListChangedType);

            customers.SuspendChangeNotification();
            // Resuming with false raises nothing, and Refresh(false) raises nothing either, so
            // _changes still holds only the earlier Reset.
            customers.ResumeChangeNotification(false);
            customers.Refresh(false);
            Assert.Single(_changes);
        }

        [Fact]
        public void ChangingTheConnectionStringRefreshesAttachedRecordsets()
        {
            VirtualRecordset customers = Customers();
            Assert.Equal(4, customers.Count);

            // Setting a new connection string makes the attached recordset reload from the new
            // database and raise Reset.
            _connection.ConnectionString = _odbc.CreateDatabase(
                "CREATE TABLE Customers (CustomerID TEXT PRIMARY KEY, CompanyName TEXT, Country TEXT)",
                "INSERT INTO Customers VALUES ('WOLZA', 'Wolski', 'Poland')");

            Assert.Equal(ListChangedType.Reset, _changes.Last().ListChangedType);
            Assert.Single(customers);
            Assert.Equal("WOLZA", customers[0]["CustomerID"]);
        }

        [Fact]
        public void MisconfiguredRecordsetsFail()
        {
            // Without a connection, both Count and Refresh throw InvalidOperationException.
            VirtualRecordset customers = new VirtualRecordset();
            customers.SelectClause = "SELECT * FROM Customers";
            Assert.Throws<InvalidOperationException>(() => customers.Count);
            Assert.Throws<InvalidOperationException>(() => customers.Refresh());

            // A missing select clause, or one naming an unknown table, gives InvalidQuery. The
            // message carries the query text and the provider's error is the inner exception.
            customers = new VirtualRecordset(_connection, "Customers", "CustomerID", null);
            Assert.Throws<InvalidQuery>(() => customers.Count);

            customers.SelectClause = "SELECT * FROM Nowhere";
            InvalidQuery error = Assert.Throws<InvalidQuery>(() => customers.Count);
            Assert.Contains("SELECT * FROM Nowhere", error.Message);
            Assert.NotNull(error.InnerException);

            // A record type that does not derive from VirtualRecord is rejected with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => customers.VirtualRecordType = typeof(string));
        }
    }
}
