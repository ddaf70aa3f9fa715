/*
 * Tests AddMembersToServer against the stubs. The Oracle client keeps cubes.db as a SQLite file,
 * and the AnalysisService stub treats the folder olap as the server, a folder in it as a cube and
 * a text file as a role with one member a line. Each test gets a new instance, whose constructor
 * removes the database and the server folder, builds the schema and maps the project Sales to the
 * cube SalesCube. The calls go ConnectToOLAP, then Add, Delete or DeleteNotFound, then
 * DisconnectFromOLAP. The stub holds role changes in memory until UpdateDB, so role files are
 * checked only after the disconnect.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using CubesRolesConfigurator.Data;
using Xunit;

namespace CubesRolesConfigurator.Tests
{
    /// <summary>
    /// The settings point at cubes.db, Sql and the server folder olap in the test's own folder.
    /// </summary>
    public class SyncTests : IDisposable
    {
        /// <summary>
        /// Folder for the .role files; the database and the server folder are relative to the
        /// working folder instead.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// The stub reads only Data Source, so this opens the same cubes.db file that the settings
        /// name.
        /// </summary>
        private readonly OracleConnection db = new OracleConnection("Data Source=cubes.db");

        public SyncTests()
        {
            // File.Delete does nothing when the file is missing, and SQLite creates an empty file
            // on Open, so each test starts from a bare database.
            File.Delete("cubes.db");
            if (Directory.Exists("olap"))
                Directory.Delete("olap", true);
            db.Open();
            exec(File.ReadAllText(Path.Combine("Sql", "schema.sql")));
            // With this row, ConnectToOLAP("Sales") works on the cube folder SalesCube, as the
            // first and last tests show.
            exec("INSERT INTO utl_cubes_etl_dates VALUES ('Sales', 'SalesCube')");
        }

        public void Dispose()
        {
            db.Close();
        }

        private void exec(string sql)
        {
            using (OracleCommand command = new OracleCommand(sql, db))
                command.ExecuteNonQuery();
        }

        private List<string> log()
        {
            List<string> rows = new List<string>();
            using (OracleCommand command = new OracleCommand("SELECT action, account, sitegroup, sitename FROM utl_access_log", db))
            using (IDataReader reader = command.ExecuteReader())
                while (reader.Read())
                    rows.Add(reader[0] + " " + reader[1] + " " + reader[2] + " " + reader[3]);
            return rows;
        }

        private static string serverRole(string cube, params string[] members)
        {
            Directory.CreateDirectory(Path.Combine("olap", cube));
            // The server role file has no .role extension while the tests pass Role1.role, so
            // AddMembersToServer is expected to drop the extension.
            string file = Path.Combine("olap", cube, "Role1");
            File.WriteAllLines(file, members);
            return file;
        }

        [Fact]
        public void SyncMakesTheServerRoleHoldTheFileMembers()
        {
            // corp\IVANOV differs from the file's CORP\ivanov only in case, and CORP\stale is on
            // the server alone.
            string role = serverRole("SalesCube", "corp\\IVANOV", "CORP\\stale");
            Rules rules = new Rules();
            rules.Init(RulesTests.WriteRole(Path.Combine(dir, "Sales"), "Role1.role", "CORP\\ivanov", "CORP\\petrov"));

            // As ThreadWindow.startTh runs it.
            AddMembersToServer adder = new AddMembersToServer();
            adder.ConnectToOLAP("Sales");
            List<string> usersList = new List<string>();
            foreach (DataRow userrow in rules.Data.Table.Rows)
            {
                usersList.Add(userrow["UserName"].ToString());
                adder.Add(userrow["UserName"].ToString(), "Role1.role", "tester");
            }
            // DeleteNotFound removes the server members missing from usersList, here CORP\stale.
            adder.DeleteNotFound(usersList, "Role1.role", "Sales");
            adder.DisconnectFromOLAP();

            // IVANOV keeps the server's spelling because the stub matches names without regard to
            // case and does not add it again; petrov is added.
            Assert.Equal(new[] { "corp\\IVANOV", "CORP\\petrov" }, File.ReadAllLines(role));
            // Only the add is logged: neither the member already present nor the removal by
            // DeleteNotFound leaves a log row.
            Assert.Equal(new[] { "CREATE CORP\\petrov Role1.role SalesCube" }, log());
            Assert.Equal("", adder.GetError());
        }

        [Fact]
        public void ConnectFallsBackToTheProjectNameAndRecordsWhatFails()
        {
            // Stock has no row in utl_cubes_etl_dates, yet connecting gives no error because
            // olap/Stock exists, so the project name serves as the cube.
            serverRole("Stock");
            AddMembersToServer adder = new AddMembersToServer();
            adder.ConnectToOLAP("Stock");
            Assert.Equal("", adder.GetError());

            adder = new AddMembersToServer();
            // Nowhere has neither a row nor a folder. The error is collected and read through
            // GetError after Add, naming the table, the project and the role, and nothing is
            // logged.
            adder.ConnectToOLAP("Nowhere");
            adder.Add("CORP\\ivanov", "Role1.role", "tester");
            Assert.Contains("utl_cubes_etl_dates", adder.GetError());
            Assert.Contains("Nowhere", adder.GetError());
            Assert.Contains("Role1", adder.GetError());
            Assert.Empty(log());
        }

        [Fact]
        public void DeleteRemovesTheMemberAndLogsIt()
        {
            string role = serverRole("SalesCube", "CORP\\ivanov", "CORP\\petrov");
            AddMembersToServer adder = new AddMembersToServer();
            adder.ConnectToOLAP("Sales");

            // The name differs in case from the stored CORP\petrov. The stub still removes it, and
            // the log keeps the name as passed.
            adder.Delete("corp\\PETROV", "Role1.role", "tester");
            adder.DisconnectFromOLAP();

            Assert.Equal(new[] { "CORP\\ivanov" }, File.ReadAllLines(role));
            Assert.Equal(new[] { "DELETE corp\\PETROV Role1.role SalesCube" }, log());
        }
    }
}
