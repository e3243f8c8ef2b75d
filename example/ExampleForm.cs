/*
 * Example: a form whose DataGridView is bound to a VirtualRecordset over a VirtualConnection.
 * Arguments: an ODBC connection string, then the table name, its primary key and the select clause.
 */
using System;
using System.Windows.Forms;

namespace Infralution.VirtualData.Example
{
    public class ExampleForm : Form
    {
        public readonly DataGridView Grid = new DataGridView();

        public ExampleForm(string connectionString, string tableName, string primaryKey, string selectClause)
        {
            VirtualConnection connection = new VirtualConnection();
            connection.ConnectionString = connectionString;
            Grid.Dock = DockStyle.Fill;
            Grid.DataSource = new VirtualRecordset(connection, tableName, primaryKey, selectClause);
            Controls.Add(Grid);
            Text = tableName;
        }

        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new ExampleForm(args[0], args[1], args[2], args[3]));
        }
    }
}
