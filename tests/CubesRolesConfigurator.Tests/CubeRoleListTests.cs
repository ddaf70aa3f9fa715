/*
 * Tests CubeRoleList: adding role file paths as rows, saving and loading the list as a file, and
 * deploying a role's cube solution. xUnit makes a new instance for each test, so each test gets
 * its own fresh temporary folder. The deploy test runs the returned process on a task with a time
 * limit. It then reads devenv.log beside the chosen solution and the rewritten .ds file.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using CubesRolesConfigurator.Data;
using Xunit;

namespace CubesRolesConfigurator.Tests
{
    public class CubeRoleListTests
    {
        /// <summary>
        /// Created when the field is set, under a new GUID name, so no two tests share files;
        /// nothing in the class removes it afterwards.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        [Fact]
        public void AddRowTakesCubeFromFolderAndSkipsRepeat()
        {
            CubeRoleList list = new CubeRoleList();
            string file = Path.Combine(dir, "Sales", "Role1.role");

            // The role file is never created, since AddRow is given only its path. Adding the same
            // path twice must leave one row, whose CubeName is the parent folder's name.
            list.AddRow(file);
            list.AddRow(file);

            DataRow row = list.MainTable.Table.Rows[0];
            Assert.Single(list.MainTable.Table.Rows);
            Assert.Equal("Sales", row["CubeName"]);
            Assert.Equal("Role1.role", row["ShortFileName"]);
        }

        [Fact]
        public void SaveAndLoadFillsMissingShortFileName()
        {
            CubeRoleList list = new CubeRoleList();
            list.AddRow(Path.Combine(dir, "Sales", "Role1.role"));
            list.AddRow(Path.Combine(dir, "Stock", "Role2.role"));
            // Clearing ShortFileName before saving checks that Load derives it again from the
            // row's path, giving Role2.role.
            list.MainTable.Table.Rows[1]["ShortFileName"] = DBNull.Value;
            string saved = Path.Combine(dir, "list.xml");
            list.Save(saved);

            CubeRoleList loaded = new CubeRoleList();
            loaded.Load(saved);

            Assert.Equal(2, loaded.MainTable.Count);
            Assert.Equal("Stock", loaded.MainTable[1]["CubeName"]);
            Assert.Equal("Role2.role", loaded.MainTable[1]["ShortFileName"]);
        }

        [Fact]
        public void DeployRebuildsThenDeploysTheSolution()
        {
            // Enough projects that the build log outgrows a pipe's buffer.
            string sln = Path.Combine(dir, "Cubes.sln");
            // Each entry is about 95 characters, so the file grows to roughly 95 KB.
            for (int i = 0; i < 1000; i++)
                File.AppendAllText(sln, "Project(\"{F14B399A-7131-4C87-9E4B-1186C45EF12D}\") = \"Cube" + i + "\", \"Cube" + i + "\\Cube" + i + ".dwproj\"\nEndProject\n");
            string ds = Path.Combine(dir, "Sales", "Cubes.ds");
            Directory.CreateDirectory(Path.GetDirectoryName(ds));
            // Empty credentials for the csodb source, which the deploy is expected to fill in, as
            // the last assertion of this block checks.
            File.WriteAllText(ds, "<DataSource><ConnectionString>Data Source=csodb;User ID=;Password=;</ConnectionString></DataSource>");
            deploy(Path.Combine(dir, "Sales"));
            // The solution is taken from the folder above the role's folder, rebuilt and then
            // deployed, and the log lies next to it.
            Assert.Equal(new[] { "rebuild " + sln, "deploy " + sln }, File.ReadAllLines(Path.Combine(dir, "devenv.log")));
            Assert.Contains("User ID=cubes;Password=secret;", File.ReadAllText(ds));

            // With none in the folder above, the solution in the role's own folder is taken.
            string cubeDir = Path.Combine(dir, "Other", "Stock");
            Directory.CreateDirectory(cubeDir);
            // The folder above, Other, holds no .sln, so Stock.sln must be used; the second entry
            // of its log is the deploy step.
            File.WriteAllText(Path.Combine(cubeDir, "Stock.sln"), "");
            deploy(cubeDir);
            Assert.Equal("deploy " + Path.Combine(cubeDir, "Stock.sln"), File.ReadAllLines(Path.Combine(cubeDir, "devenv.log"))[1]);
        }

        private static void deploy(string cubeDir)
        {
            CubeRoleList list = new CubeRoleList();
            list.AddRow(RulesTests.WriteRole(cubeDir, "Role1.role"));
            // Deploy and WaitForExit run on a task, so the wait can be cut off after 30 seconds
            // and fail the test instead of hanging it.
            Task<Process> run = Task.Run(() => { Process process = CubeRoleList.Deploy(list.MainTable.Table.Rows[0]); process.WaitForExit(); return process; });
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "devenv did not finish");
            // Result is read only after Wait has returned true, so it does not block.
            using (Process process = run.Result)
                Assert.Equal(0, process.ExitCode);
        }
    }
}
