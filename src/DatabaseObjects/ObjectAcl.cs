using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects.Postgres;

namespace DatabaseObjects
{
    /// <summary>
    /// One entry of an access control list: the privileges that Name (the grantee, PUBLIC when
    /// empty) holds.
    /// </summary>
    public class ObjectAcl : DatabaseObject
    {
        private static readonly Dictionary<char, string> PrivilegeNames = new Dictionary<char, string>
        {
            ['r'] = "SELECT", ['w'] = "UPDATE", ['a'] = "INSERT", ['d'] = "DELETE", ['D'] = "TRUNCATE", ['x'] = "REFERENCES",
            ['t'] = "TRIGGER", ['X'] = "EXECUTE", ['U'] = "USAGE", ['C'] = "CREATE", ['c'] = "CONNECT", ['T'] = "TEMPORARY",
            ['s'] = "SET", ['A'] = "ALTER SYSTEM"
        };

        public List<Privilege> Privileges { get; set; } = new List<Privilege>();

        /// <summary>
        /// Reads aclitem texts such as "alice=arw*/bob", where * gives the privilege before it
        /// with grant option; a null list gives no entries.
        /// </summary>
        public static List<ObjectAcl> Parse(string[] aclItems)
        {
            var acls = new List<ObjectAcl>();
            foreach (var aclItem in aclItems ?? Array.Empty<string>())
            {
                var slash = aclItem.LastIndexOf('/');
                var equals = aclItem.LastIndexOf('=', slash);
                var grantee = aclItem.Substring(0, equals).Trim('"');
                var acl = new ObjectAcl { Name = grantee.Length == 0 ? "PUBLIC" : grantee };
                foreach (var letter in aclItem.Substring(equals + 1, slash - equals - 1))
                {
                    if (letter == '*')
                        acl.Privileges.Last().WithGrantOption = true;
                    else
                        acl.Privileges.Add(new Privilege { Name = PrivilegeNames[letter] });
                }

                acls.Add(acl);
            }

            return acls;
        }
    }

    public class Privilege : DatabaseObject
    {
        public bool WithGrantOption { get; set; }
    }

    /// <summary>
    /// A role that is a member of the role that holds it.
    /// </summary>
    public class RoleMember : DatabaseObject
    {
    }
}
