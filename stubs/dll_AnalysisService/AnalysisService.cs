// Stand-in for the maker's Analysis Services library. The server is a folder (setting
// OLAPServer): a folder a database, named by the cube, and a file a role holding a member a line.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace dll_AnalysisService
{
    public class AnalysisService
    {
        private string serverName = ConfigurationManager.AppSettings["OLAPServer"];
        // Roles read so far by file, with their pending changes; written by UpdateDB.
        private Dictionary<string, List<string>> roles = new Dictionary<string, List<string>>();

        public void ConnectAnalysisServices(string server, string cube, out string err)
        {
            serverName = server;
            err = CheckState(cube) ? string.Empty : "Database " + cube + " is not on the server " + server + ". ";
        }

        public bool CheckState(string cube)
        {
            return Directory.Exists(Path.Combine(serverName, cube));
        }

        /// <summary>
        /// True when the member is already in the role (or the role is missing), false when it is
        /// added.
        /// </summary>
        public bool AddNewMembers(string member, string role, string cube, out string err)
        {
            List<string> members = getRole(role, cube, out err);
            if (members == null || members.Exists(m => sameName(m, member)))
                return true;
            members.Add(member);
            return false;
        }

        public void DeleteMembers(string member, string role, string cube, out string err)
        {
            List<string> members = getRole(role, cube, out err);
            if (members != null)
                members.RemoveAll(m => sameName(m, member));
        }

        /// <summary>
        /// Removes the role's members that the list lacks.
        /// </summary>
        public void DeleteNotFound(List<string> keep, string role, string cube)
        {
            string err;
            List<string> members = getRole(role, cube, out err);
            if (members != null)
                members.RemoveAll(m => !keep.Exists(k => sameName(k, m)));
        }

        public void UpdateDB()
        {
            foreach (KeyValuePair<string, List<string>> role in roles)
                File.WriteAllLines(role.Key, role.Value);
        }

        public void Disconnect()
        {
            roles.Clear();
        }

        private List<string> getRole(string role, string cube, out string err)
        {
            err = string.Empty;
            string file = Path.Combine(serverName, cube, role);
            List<string> members;
            if (!roles.TryGetValue(file, out members))
            {
                if (!File.Exists(file))
                {
                    err = "Role " + role + " is not in the database " + cube + ". ";
                    return null;
                }
                members = new List<string>(File.ReadAllLines(file));
                members.RemoveAll(string.IsNullOrWhiteSpace);
                roles.Add(file, members);
            }
            return members;
        }

        private static bool sameName(string a, string b)
        {
            return string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
