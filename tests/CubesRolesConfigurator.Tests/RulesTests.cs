/*
 * Tests Rules and DataSource.SavePassword. Rules loads a .role file's members into rows with a
 * UserName column and writes each change back to the file, while SavePassword fills credentials in
 * a .ds file. WriteRole builds role XML in the Analysis Services engine namespace and is shared
 * with the other test classes. fileMembers and rowMembers read the names back from the file and
 * from the rows, so each step can compare the two. Directory lookups go through the
 * AccountManagement stub, which reads this machine's /etc/passwd.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using CubesRolesConfigurator.Data;
using Xunit;

namespace CubesRolesConfigurator.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Only a path: WriteRole or the test itself creates the folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        /// <summary>
        /// Writes a .role file in the folder with the members given.
        /// </summary>
        public static string WriteRole(string folder, string name, params string[] members)
        {
            Directory.CreateDirectory(folder);
            // Returns the full path, which callers pass to Rules.Init or CubeRoleList.AddRow.
            string file = Path.Combine(folder, name);
            string xml = "<Role xmlns=\"http://schemas.microsoft.com/analysisservices/2003/engine\"><ID>Role</ID><Name>Role</Name><Members>";
            // With no members this leaves an empty Members element.
            foreach (string member in members)
                xml += "<Member><Name>" + member + "</Name></Member>";
            File.WriteAllText(file, xml + "</Members></Role>");
            return file;
        }

        private static string[] fileMembers(string file)
        {
            List<string> names = new List<string>();
            // GetElementsByTagName matches the unprefixed name in the default namespace. In files
            // WriteRole writes, a Member holds only its Name, so InnerText is the login.
            foreach (XmlElement member in doc(file).GetElementsByTagName("Member"))
                names.Add(member.InnerText);
            return names.ToArray();
        }

        private static string[] rowMembers(Rules rules)
        {
            List<string> names = new List<string>();
            // Names come back in row order, so the assertions check order as well as content.
            foreach (DataRow row in rules.Data.Table.Rows)
                names.Add(row["UserName"].ToString());
            return names.ToArray();
        }

        [Fact]
        public void MembersAreListedDeletedAddedAndRemoved()
        {
            // isidorov ends with sidorov, which the last step of this test relies on.
            string file = WriteRole(dir, "Role1.role", "CORP\\ivanov", "CORP\\petrov", "CORP\\sidorov", "CORP\\isidorov");
            Rules rules = new Rules();
            rules.Init(file);
            Assert.Equal(new[] { "CORP\\ivanov", "CORP\\petrov", "CORP\\sidorov", "CORP\\isidorov" }, rowMembers(rules));

            // The row at index 1 is petrov's, and the file is expected to change at once, with no
            // separate save.
            rules.Delete("CORP\\petrov", rules.Data[1]);
            Assert.Equal(new[] { "CORP\\ivanov", "CORP\\sidorov", "CORP\\isidorov" }, rowMembers(rules));
            Assert.Equal(rowMembers(rules), fileMembers(file));

            // smirnov is appended with the CORP\ prefix. IVANOV is skipped because ivanov is
            // already there, case aside, and the empty login adds nothing.
            rules.Save(new[] { "smirnov", "IVANOV", "" });
            Assert.Equal(new[] { "CORP\\ivanov", "CORP\\sidorov", "CORP\\isidorov", "CORP\\smirnov" }, rowMembers(rules));
            Assert.Equal(rowMembers(rules), fileMembers(file));

            // A login that ends another member's login removes only its own member.
            rules.DeleteFromList(new[] { "sidorov" });
            Assert.Equal(new[] { "CORP\\ivanov", "CORP\\isidorov", "CORP\\smirnov" }, rowMembers(rules));
            Assert.Equal(rowMembers(rules), fileMembers(file));
        }

        [Fact]
        public void SaveCreatesMembersWhenTheRoleHasNone()
        {
            // This role file has no Members element at all, so Save has to create one.
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "Empty.role");
            File.WriteAllText(file, "<Role xmlns=\"http://schemas.microsoft.com/analysisservices/2003/engine\"><Name>Empty</Name></Role>");
            Rules rules = new Rules();
            rules.Init(file);

            rules.Save(new[] { "ivanov" });

            Assert.Equal(new[] { "CORP\\ivanov" }, fileMembers(file));
        }

        [Fact]
        public void FindEmptyUsersGivesLoginsGoneFromTheDirectory()
        {
            Rules rules = new Rules();
            // Set before Init; it becomes the ShortFileName of each row that FindEmptyUsers
            // returns.
            rules.rolename = "Role1.role";
            // The directory stub drops CORP\ and compares the rest with /etc/passwd accounts
            // without regard to case. So ROOT matches root, and only the second login is reported.
            rules.Init(WriteRole(dir, "Role1.role", "CORP\\ROOT", "CORP\\nobody_here_at_all"));
            List<DataRow> empty = new List<DataRow>();

            rules.FindEmptyUsers(ref empty);

            Assert.Single(empty);
            // The reported login comes back in upper case.
            Assert.Equal("CORP\\NOBODY_HERE_AT_ALL", empty[0]["UserName"]);
            Assert.Equal("Role1.role", empty[0]["ShortFileName"]);
            Rules found = new Rules();
            // InitEmptyUsers fills Data from the found rows, keeping the same UserName values.
            found.InitEmptyUsers(empty);
            Assert.Equal(new[] { "CORP\\NOBODY_HERE_AT_ALL" }, rowMembers(found));
        }

        [Fact]
        public void SavePasswordFillsOnlyEmptyCsodbCredentials()
        {
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "Cubes.ds");
            File.WriteAllText(file, "<DataSource>"
                + "<ConnectionString>Provider=OraOLEDB;Data Source=csodb;User ID=;Password=;</ConnectionString>"
                + "<ConnectionString>Data Source=csodb;User ID=x;Password=y;</ConnectionString>"
                + "<ConnectionString>Data Source=other;User ID=;Password=;</ConnectionString></DataSource>");

            // Only the first string qualifies: it names csodb and has an empty User ID and
            // Password, which become cubes and secret while the Provider part stays. The second
            // already has credentials, and the third names another source.
            DataSource.SavePassword(file);

            XmlNodeList strings = doc(file).GetElementsByTagName("ConnectionString");
            Assert.Equal("Provider=OraOLEDB;Data Source=csodb;User ID=cubes;Password=secret;", strings[0].InnerText);
            Assert.Equal("Data Source=csodb;User ID=x;Password=y;", strings[1].InnerText);
            Assert.Equal("Data Source=other;User ID=;Password=;", strings[2].InnerText);
        }

        private static XmlDocument doc(string file)
        {
            // The file is loaded fresh on each call, so every check reads what is on disk at that
            // moment.
            XmlDocument result = new XmlDocument();
            result.Load(file);
            return result;
        }
    }
}
