using EldaRo.Authorization.Base.Users;
using Microsoft.AspNet.Identity;

namespace EldaRo.Authorization.Users
{
    /// <summary>
    /// Base of an application's user type; TUser is that type itself.
    /// </summary>
    public abstract class CalrivexSysUser<TUser> : UserBase, IUser<long> where TUser : CalrivexSysUser<TUser>
    {
    }
}
