namespace EldaRo.Zero.Configuration
{
    /// <summary>
    /// A role that every tenant has.
    /// </summary>
    public class StaticRoleDefinition
    {
        public StaticRoleDefinition(string roleName)
        {
            RoleName = roleName;
        }

        public string RoleName { get; }
    }
}
