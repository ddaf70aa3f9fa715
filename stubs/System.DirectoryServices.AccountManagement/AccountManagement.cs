// Stand-in for the domain directory, which is not here: an identity is looked up among this
// machine's own accounts (the passwd file).
using System.IO;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Domain = 1
    }

    // Nothing is held open here, so Dispose has nothing to release.
    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType)
        {
        }

        public void Dispose()
        {
        }
    }

    public abstract class Principal : IDisposable
    {
        public string SamAccountName { get; protected set; }

        public void Dispose()
        {
        }
    }

    public class UserPrincipal : Principal
    {
        /// <summary>
        /// The account named after any DOMAIN\ prefix, without regard to case; null when there is
        /// none.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            string name = identityValue.Substring(identityValue.IndexOf('\\') + 1);
            foreach (string line in File.ReadAllLines("/etc/passwd"))
            {
                string account = line.Split(':')[0];
                if (string.Equals(account, name, StringComparison.OrdinalIgnoreCase))
                    return new UserPrincipal { SamAccountName = account };
            }
            return null;
        }
    }
}
