/*
 * Read-only data holders for sign-in: credentials, a store, a franchisee menu, and the access
 * result that groups a user id with its stores, optional hierarchy and menus. Each class sets its
 * properties only in its constructor.
 */
namespace MenuTester
{
    public class Credentials
    {
        public string ClientCode { get; }
        public string Username   { get; }
        public string Password   { get; }

        public Credentials(string clientCode, string username, string password)
        {
            ClientCode = clientCode;
            Username   = username;
            Password   = password;
        }
    }

    public class Store
    {
        public int    Id   { get; }
        public string Code { get; }
        public string Name { get; }

        public Store(int id, string code, string name)
        {
            Id   = id;
            Code = code;
            Name = name;
        }
    }

    public class FranchiseeMenu
    {
        public int    Id     { get; }
        public string Name   { get; }
        public int    MenuId { get; }

        public FranchiseeMenu(int id, string name, int menuId)
        {
            Id     = id;
            Name   = name;
            MenuId = menuId;
        }
    }

    public class LoginAccess
    {
        public int                   UserId           { get; }
        /// <summary>
        /// The constructor keeps the caller's list rather than a copy, so the caller can still add
        /// or remove items.
        /// </summary>
        public System.Collections.Generic.List<Store> Stores { get; }
        /// <summary>
        /// Nullable, so an access result may carry no hierarchy.
        /// </summary>
        public int?                  HierarchyId      { get; }
        public System.Collections.Generic.List<FranchiseeMenu> FranchiseeMenus { get; }

        public LoginAccess(int userId, System.Collections.Generic.List<Store> stores, int? hierarchyId,
            System.Collections.Generic.List<FranchiseeMenu> franchiseeMenus)
        {
            UserId           = userId;
            Stores           = stores;
            HierarchyId      = hierarchyId;
            FranchiseeMenus  = franchiseeMenus;
        }
    }
}
