/*
 * Carries a permission name and whether it is granted, optionally with an operation type and data
 * key; each constructor chains down to the two-argument one, and the properties are set only
 * there.
 */
namespace EldaRo.Authorization.Base.Permissions
{
    public class PermissionGrantInfo
    {
        public string Name { get; private set; }

        public int OperType { get; private set; }
        public string DataKey { get; private set; }

        public bool IsGranted { get; private set; }

        public PermissionGrantInfo(string name, bool isGranted)
        {
            Name = name;
            IsGranted = isGranted;
        }

        public PermissionGrantInfo(string name,int? operType,string dataKey,bool isGranted)
            : this(name, isGranted)
        {
            // A null operType is stored as 0.
            OperType = operType ?? 0;
            DataKey = dataKey;
        }

        public PermissionGrantInfo(string name, OperType operType, string dataKey, bool isGranted)
            : this(name, (int)operType, dataKey, isGranted)
        {
        }
    }
}
